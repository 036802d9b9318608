// Stand-in for the plug-in's polling duplex HTTP binding: a duplex session over plain HTTP POSTs to
// the endpoint address. Messages to the service are POSTed as they are sent; in between the client
// polls the same address (an empty POST with the header "X-Polling-Duplex: poll") and a non-empty
// answer is a message for the client's callback. Every request carries the session id in the header
// "X-Polling-Duplex-Session". With no answer from the service for InactivityTimeout the channel faults.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.ServiceModel.Channels;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace System.ServiceModel
{
	public class PollingDuplexHttpBinding : Binding
	{
		public PollingDuplexHttpBinding()
		{
			InactivityTimeout = TimeSpan.FromMinutes(10);
		}

		public TimeSpan InactivityTimeout { get; set; }

		public override string Scheme
		{
			get { return "http"; }
		}

		public override BindingElementCollection CreateBindingElements()
		{
			return new BindingElementCollection
			{
				new TextMessageEncodingBindingElement(MessageVersion.Soap12WSAddressing10, Encoding.UTF8),
				new PollingDuplex.PollingDuplexTransportBindingElement(InactivityTimeout)
			};
		}
	}
}

namespace System.ServiceModel.PollingDuplex
{
	internal class PollingDuplexTransportBindingElement : TransportBindingElement
	{
		internal readonly TimeSpan InactivityTimeout;

		public PollingDuplexTransportBindingElement(TimeSpan inactivityTimeout)
		{
			InactivityTimeout = inactivityTimeout;
		}

		public override string Scheme
		{
			get { return "http"; }
		}

		public override BindingElement Clone()
		{
			return new PollingDuplexTransportBindingElement(InactivityTimeout);
		}

		public override bool CanBuildChannelFactory<TChannel>(BindingContext context)
		{
			return typeof(TChannel) == typeof(IDuplexSessionChannel);
		}

		public override IChannelFactory<TChannel> BuildChannelFactory<TChannel>(BindingContext context)
		{
			MessageEncodingBindingElement encoding = context.BindingParameters.Find<MessageEncodingBindingElement>()
				?? new TextMessageEncodingBindingElement(MessageVersion.Soap12WSAddressing10, Encoding.UTF8);
			return (IChannelFactory<TChannel>)(object)new PollingDuplexChannelFactory(context.Binding, encoding.CreateMessageEncoderFactory().Encoder, InactivityTimeout);
		}
	}

	internal static class Async
	{
		public static IAsyncResult Begin<T>(Func<T> work, AsyncCallback callback, object state)
		{
			TaskCompletionSource<T> tcs = new TaskCompletionSource<T>(state);
			ThreadPool.QueueUserWorkItem(_ =>
			{
				try { tcs.SetResult(work()); }
				catch (Exception ex) { tcs.SetException(ex); }
				if (callback != null)
					callback(tcs.Task);
			});
			return tcs.Task;
		}

		public static T End<T>(IAsyncResult result)
		{
			return ((Task<T>)result).GetAwaiter().GetResult();
		}
	}

	internal class PollingDuplexChannelFactory : ChannelFactoryBase<IDuplexSessionChannel>
	{
		private readonly MessageEncoder encoder;
		private readonly TimeSpan inactivityTimeout;

		public PollingDuplexChannelFactory(IDefaultCommunicationTimeouts timeouts, MessageEncoder encoder, TimeSpan inactivityTimeout)
			: base(timeouts)
		{
			this.encoder = encoder;
			this.inactivityTimeout = inactivityTimeout;
		}

		public override T GetProperty<T>()
		{
			if (typeof(T) == typeof(MessageVersion))
				return (T)(object)encoder.MessageVersion;
			return base.GetProperty<T>();
		}

		protected override IDuplexSessionChannel OnCreateChannel(EndpointAddress address, Uri via)
		{
			return new PollingDuplexSessionChannel(this, encoder, address, via ?? address.Uri, inactivityTimeout);
		}

		protected override void OnOpen(TimeSpan timeout) { }

		protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state)
		{
			return Async.Begin(() => true, callback, state);
		}

		protected override void OnEndOpen(IAsyncResult result)
		{
			Async.End<bool>(result);
		}
	}

	internal class PollingDuplexSessionChannel : ChannelBase, IDuplexSessionChannel, IDuplexSession
	{
		private readonly MessageEncoder encoder;
		private readonly TimeSpan inactivityTimeout;
		private readonly BlockingCollection<Message> inbox = new BlockingCollection<Message>();
		private readonly CancellationTokenSource closing = new CancellationTokenSource();
		private DateTime lastAnswer;

		public PollingDuplexSessionChannel(ChannelManagerBase manager, MessageEncoder encoder, EndpointAddress address, Uri via, TimeSpan inactivityTimeout)
			: base(manager)
		{
			this.encoder = encoder;
			this.inactivityTimeout = inactivityTimeout;
			RemoteAddress = address;
			Via = via;
			LocalAddress = new EndpointAddress(EndpointAddress.AnonymousUri);
			Id = Guid.NewGuid().ToString();
		}

		public EndpointAddress RemoteAddress { get; private set; }
		public Uri Via { get; private set; }
		public EndpointAddress LocalAddress { get; private set; }
		public string Id { get; private set; }
		public IDuplexSession Session { get { return this; } }

		public override T GetProperty<T>()
		{
			if (typeof(T) == typeof(MessageVersion))
				return (T)(object)encoder.MessageVersion;
			return base.GetProperty<T>();
		}

		/// <summary>One HTTP exchange: posts the message (null = a poll) and returns the message in the
		/// answer, or null for an empty answer.</summary>
		private Message Exchange(Message message)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Via);
			request.Method = "POST";
			request.Headers["X-Polling-Duplex-Session"] = Id;
			if (message == null)
			{
				request.Headers["X-Polling-Duplex"] = "poll";
				request.ContentLength = 0;
			}
			else
			{
				request.ContentType = encoder.ContentType;
				using (Stream body = request.GetRequestStream())
					encoder.WriteMessage(message, body);
			}
			using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
			{
				lastAnswer = DateTime.UtcNow;
				MemoryStream answer = new MemoryStream();
				response.GetResponseStream().CopyTo(answer);
				if (answer.Length == 0)
					return null;
				answer.Position = 0;
				return encoder.ReadMessage(answer, int.MaxValue, response.ContentType);
			}
		}

		private void Poll()
		{
			while (State == CommunicationState.Opened)
			{
				try
				{
					Message message = Exchange(null);
					if (message != null)
						inbox.Add(message);
					else
						closing.Token.WaitHandle.WaitOne(500);
				}
				catch (Exception)
				{
					if (State != CommunicationState.Opened)
						break;
					if (DateTime.UtcNow - lastAnswer > inactivityTimeout)
					{
						Fault();
						break;
					}
					closing.Token.WaitHandle.WaitOne(500);
				}
			}
		}

		public void Send(Message message)
		{
			Send(message, DefaultSendTimeout);
		}

		public void Send(Message message, TimeSpan timeout)
		{
			if (message.Headers.To == null)
				RemoteAddress.ApplyTo(message);
			Message answer = Exchange(message);
			if (answer != null)
				inbox.Add(answer);
		}

		public IAsyncResult BeginSend(Message message, AsyncCallback callback, object state)
		{
			return BeginSend(message, DefaultSendTimeout, callback, state);
		}

		public IAsyncResult BeginSend(Message message, TimeSpan timeout, AsyncCallback callback, object state)
		{
			return Async.Begin(() => { Send(message, timeout); return true; }, callback, state);
		}

		public void EndSend(IAsyncResult result)
		{
			Async.End<bool>(result);
		}

		public bool TryReceive(TimeSpan timeout, out Message message)
		{
			int ms = timeout.TotalMilliseconds >= int.MaxValue ? Timeout.Infinite : (int)timeout.TotalMilliseconds;
			try
			{
				return inbox.TryTake(out message, ms, closing.Token);
			}
			catch (OperationCanceledException)
			{
				// A closed session answers with no message.
				message = null;
				return true;
			}
		}

		public Message Receive()
		{
			return Receive(DefaultReceiveTimeout);
		}

		public Message Receive(TimeSpan timeout)
		{
			Message message;
			if (!TryReceive(timeout, out message))
				throw new TimeoutException("No message within " + timeout);
			return message;
		}

		public IAsyncResult BeginReceive(AsyncCallback callback, object state)
		{
			return BeginReceive(DefaultReceiveTimeout, callback, state);
		}

		public IAsyncResult BeginReceive(TimeSpan timeout, AsyncCallback callback, object state)
		{
			return Async.Begin(() => Receive(timeout), callback, state);
		}

		public Message EndReceive(IAsyncResult result)
		{
			return Async.End<Message>(result);
		}

		public IAsyncResult BeginTryReceive(TimeSpan timeout, AsyncCallback callback, object state)
		{
			return Async.Begin(() =>
			{
				Message message;
				bool got = TryReceive(timeout, out message);
				return Tuple.Create(got, message);
			}, callback, state);
		}

		public bool EndTryReceive(IAsyncResult result, out Message message)
		{
			Tuple<bool, Message> r = Async.End<Tuple<bool, Message>>(result);
			message = r.Item2;
			return r.Item1;
		}

		public bool WaitForMessage(TimeSpan timeout)
		{
			return SpinWait.SpinUntil(() => inbox.Count > 0 || closing.IsCancellationRequested, timeout);
		}

		public IAsyncResult BeginWaitForMessage(TimeSpan timeout, AsyncCallback callback, object state)
		{
			return Async.Begin(() => WaitForMessage(timeout), callback, state);
		}

		public bool EndWaitForMessage(IAsyncResult result)
		{
			return Async.End<bool>(result);
		}

		public void CloseOutputSession()
		{
			CloseOutputSession(DefaultCloseTimeout);
		}

		public void CloseOutputSession(TimeSpan timeout)
		{
		}

		public IAsyncResult BeginCloseOutputSession(AsyncCallback callback, object state)
		{
			return BeginCloseOutputSession(DefaultCloseTimeout, callback, state);
		}

		public IAsyncResult BeginCloseOutputSession(TimeSpan timeout, AsyncCallback callback, object state)
		{
			return Async.Begin(() => true, callback, state);
		}

		public void EndCloseOutputSession(IAsyncResult result)
		{
			Async.End<bool>(result);
		}

		protected override void OnOpen(TimeSpan timeout)
		{
		}

		protected override void OnOpened()
		{
			base.OnOpened();
			lastAnswer = DateTime.UtcNow;
			new Thread(Poll) { IsBackground = true, Name = "PollingDuplex " + Via }.Start();
		}

		protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state)
		{
			return Async.Begin(() => true, callback, state);
		}

		protected override void OnEndOpen(IAsyncResult result)
		{
			Async.End<bool>(result);
		}

		protected override void OnClose(TimeSpan timeout)
		{
			closing.Cancel();
		}

		protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, object state)
		{
			closing.Cancel();
			return Async.Begin(() => true, callback, state);
		}

		protected override void OnEndClose(IAsyncResult result)
		{
			Async.End<bool>(result);
		}

		protected override void OnAbort()
		{
			closing.Cancel();
		}
	}
}
