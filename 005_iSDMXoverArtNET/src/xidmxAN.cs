using System;
using System.Net;
using System.Net.Sockets;

namespace iSDMXoverArtNET
{
    public class DMX_ConnectionDevice_Data
    {
        public static int InstanceCount = 0;
        public IPEndPoint destIP;
        public string identifierer;
        public int TimerID;
        public Int16 Universum;


        public DMX_ConnectionDevice_Data()
        {
        }

        public DMX_ConnectionDevice_Data(IPEndPoint _DestIP, string _identifierer)
        {
            InstanceCount++;
            destIP = _DestIP;
            identifierer = _identifierer;
            // TimerID takes the running InstanceCount, so the first device built this way gets 1.
            // The parameterless constructor neither increments the count nor sets an ID.
            TimerID = InstanceCount;
            Universum = 0;
        }
    }

    public class DMX_Data
    {
        public byte[] DMXData;

        public DMX_Data()
        {
            // This is one buffer slot per channel, 512 in all, each initialised to zero.
            DMXData = new byte[512];
        }
    }

    public class DMX_Send_DataSet
    {
        public int i_Channel;
        public int i_Channel_Value;
        public int i_Channel_Type;
        public int i_Channel_LastValue;
        public float f_TimeValue;
        public bool b_Channel_State;
        public int i_SendCommandCounter;
        public int i_Channel_SettoValue;
        public bool b_SendCCStop = false;
        public int i_Channel_Current_Step;
        public int i_Channel_Max_Step;
        public string s_Identifierer;
        public int i_indexNr;
        public bool b_Done;

        public DMX_Send_DataSet()
        {
        }

        public DMX_Send_DataSet(int i_channel, int i_Value, string s_identifierer, int i__IndexNr, int CanalLastValue, float f_Time = 0)
        {
            b_Done = false;
            i_Channel = i_channel;
            i_Channel_Value = 0; //Start Value (immer 0)
            f_TimeValue = f_Time;
            b_Channel_State = true;
            // An exact zero time means set at once (type 1). Any other value, even a negative one,
            // gives a fade (type 2).
            if (f_Time == 0)
            {
                //sofort Wert setzen Type 1
                i_Channel_Type = 1;
            } else
            {
                //von Value zu Wert in Zeit x soll grob mit 25 FPS gewant werden TYPE 2
                i_Channel_Type = 2;
            }
            i_Channel_SettoValue = i_Value;//Max Value
            // f_Time is scaled to milliseconds before the cast, so fractional seconds count: 2.7 s
            // gives 2700/40+1 = 68 steps, and 0.5 s gives 13 steps. One step is 40 ms, which is
            // 25 per second.
            i_Channel_Max_Step = (int) (1000 * f_Time) / 40 + 1;
            i_Channel_Current_Step = 0;
            s_Identifierer = s_identifierer;
            i_indexNr = i__IndexNr;
            i_Channel_LastValue = CanalLastValue;
         }
    }
}
