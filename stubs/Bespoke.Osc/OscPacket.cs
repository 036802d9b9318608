// Replacement (small working one) of the outside OSC library's packet types: OSC 1.0 encoding and
// decoding of messages and bundles with the argument types i, f, d, h, s, b; sending over UDP or an OscClient.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Bespoke.Common.Osc
{
    public abstract class OscPacket
    {
        /// <summary>Byte order of numbers in packets; OSC itself is big-endian (false).</summary>
        public static bool LittleEndianByteOrder { get; set; }

        private static readonly UdpClient sUdpClient = new UdpClient();

        public IPEndPoint SourceEndPoint { get; private set; }
        public string Address { get; private set; }
        private readonly OscClient mClient;

        protected OscPacket(IPEndPoint sourceEndPoint, string address, OscClient client)
        {
            if (string.IsNullOrEmpty(address) || (address[0] != '/' && address != OscBundle.BundleAddress))
                throw new ArgumentException("Address must start with '/'");
            SourceEndPoint = sourceEndPoint;
            Address = address;
            mClient = client;
        }

        public abstract byte[] ToByteArray();

        /// <summary>Sends the packet as one UDP datagram.</summary>
        public void Send(IPEndPoint destination)
        {
            byte[] data = ToByteArray();
            lock (sUdpClient)
                sUdpClient.Send(data, data.Length, destination);
        }

        /// <summary>Sends the packet over the connected TCP client given at construction.</summary>
        public void Send()
        {
            mClient.Send(this);
        }

        internal static OscPacket FromByteArray(IPEndPoint sourceEndPoint, byte[] data, ref int start, int end)
        {
            string address = ReadString(data, ref start);
            if (address == OscBundle.BundleAddress)
            {
                OscBundle bundle = new OscBundle(sourceEndPoint);
                start += 8; // time tag
                while (start < end)
                {
                    int size = ReadInt32(data, ref start);
                    int elementEnd = start + size;
                    bundle.Append(FromByteArray(sourceEndPoint, data, ref start, elementEnd));
                    start = elementEnd;
                }
                return bundle;
            }

            OscMessage message = new OscMessage(sourceEndPoint, address);
            if (start >= end)
                return message;
            string tags = ReadString(data, ref start);
            for (int i = 1; i < tags.Length; i++)
            {
                switch (tags[i])
                {
                    case 'i': message.Append(ReadInt32(data, ref start)); break;
                    case 'h': message.Append(BitConverter.ToInt64(Ordered(data, ref start, 8), 0)); break;
                    case 'f': message.Append(BitConverter.ToSingle(Ordered(data, ref start, 4), 0)); break;
                    case 'd': message.Append(BitConverter.ToDouble(Ordered(data, ref start, 8), 0)); break;
                    case 's': message.Append(ReadString(data, ref start)); break;
                    case 'b':
                        int length = ReadInt32(data, ref start);
                        byte[] blob = new byte[length];
                        Array.Copy(data, start, blob, 0, length);
                        start += Padded(length);
                        message.Append(blob);
                        break;
                    default: throw new NotSupportedException("OSC type tag '" + tags[i] + "'");
                }
            }
            return message;
        }

        private static int Padded(int length)
        {
            return (length + 3) & ~3;
        }

        private static byte[] Ordered(byte[] data, ref int start, int count)
        {
            byte[] value = new byte[count];
            Array.Copy(data, start, value, 0, count);
            start += count;
            if (BitConverter.IsLittleEndian != LittleEndianByteOrder)
                Array.Reverse(value);
            return value;
        }

        private static int ReadInt32(byte[] data, ref int start)
        {
            return BitConverter.ToInt32(Ordered(data, ref start, 4), 0);
        }

        private static string ReadString(byte[] data, ref int start)
        {
            int zero = Array.IndexOf(data, (byte)0, start);
            string value = Encoding.UTF8.GetString(data, start, zero - start);
            start += Padded(zero - start + 1);
            return value;
        }

        protected static void Write(Stream stream, byte[] value)
        {
            if (BitConverter.IsLittleEndian != LittleEndianByteOrder)
                Array.Reverse(value);
            stream.Write(value, 0, value.Length);
        }

        protected static void WriteString(Stream stream, string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            stream.Write(bytes, 0, bytes.Length);
            stream.Write(new byte[4], 0, Padded(bytes.Length + 1) - bytes.Length);
        }

        protected static void WriteBlob(Stream stream, byte[] value)
        {
            Write(stream, BitConverter.GetBytes(value.Length));
            stream.Write(value, 0, value.Length);
            stream.Write(new byte[4], 0, Padded(value.Length) - value.Length);
        }
    }

    public class OscMessage : OscPacket
    {
        private readonly List<object> mData = new List<object>();

        public OscMessage(IPEndPoint sourceEndPoint, string address) : this(sourceEndPoint, address, null) { }

        public OscMessage(IPEndPoint sourceEndPoint, string address, OscClient client)
            : base(sourceEndPoint, address, client) { }

        public IList<object> Data { get { return mData.AsReadOnly(); } }

        /// <summary>Appends an argument: int, long, float, double, string or byte[].</summary>
        public int Append<T>(T value)
        {
            object o = value;
            if (!(o is int || o is long || o is float || o is double || o is string || o is byte[]))
                throw new NotSupportedException("OSC argument type " + (o == null ? "null" : o.GetType().Name));
            mData.Add(o);
            return mData.Count - 1;
        }

        public override byte[] ToByteArray()
        {
            MemoryStream stream = new MemoryStream();
            WriteString(stream, Address);
            StringBuilder tags = new StringBuilder(",");
            foreach (object o in mData)
                tags.Append(o is int ? 'i' : o is long ? 'h' : o is float ? 'f' : o is double ? 'd' : o is string ? 's' : 'b');
            WriteString(stream, tags.ToString());
            foreach (object o in mData)
            {
                if (o is int) Write(stream, BitConverter.GetBytes((int)o));
                else if (o is long) Write(stream, BitConverter.GetBytes((long)o));
                else if (o is float) Write(stream, BitConverter.GetBytes((float)o));
                else if (o is double) Write(stream, BitConverter.GetBytes((double)o));
                else if (o is string) WriteString(stream, (string)o);
                else WriteBlob(stream, (byte[])o);
            }
            return stream.ToArray();
        }
    }

    public class OscBundle : OscPacket
    {
        internal const string BundleAddress = "#bundle";

        private readonly List<OscPacket> mPackets = new List<OscPacket>();

        public OscBundle(IPEndPoint sourceEndPoint) : this(sourceEndPoint, null) { }

        public OscBundle(IPEndPoint sourceEndPoint, OscClient client)
            : base(sourceEndPoint, BundleAddress, client) { }

        public IList<OscPacket> Data { get { return mPackets.AsReadOnly(); } }

        public int Append(OscPacket packet)
        {
            mPackets.Add(packet);
            return mPackets.Count - 1;
        }

        public override byte[] ToByteArray()
        {
            MemoryStream stream = new MemoryStream();
            WriteString(stream, BundleAddress);
            Write(stream, BitConverter.GetBytes(1L)); // time tag "immediately"
            foreach (OscPacket packet in mPackets)
            {
                byte[] element = packet.ToByteArray();
                Write(stream, BitConverter.GetBytes(element.Length));
                stream.Write(element, 0, element.Length);
            }
            return stream.ToArray();
        }
    }
}
