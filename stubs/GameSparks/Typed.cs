// Stand-in for the GameSparks SDK's typed request/response bases (GameSparks.Core). A stand-in:
// a request that is sent goes to the offline GS and its callback gets the error answer at once.
using System;
using System.Collections.Generic;

namespace GameSparks.Core
{
	public abstract class GSTypedRequest<TRequest, TResponse>
		where TRequest : GSTypedRequest<TRequest, TResponse>
		where TResponse : GSTypedResponse
	{
		protected GSRequestData request;

		protected GSTypedRequest(string requestType)
		{
			request = new GSRequestData().AddString("@class", "." + requestType);
		}

		protected abstract GSTypedResponse BuildResponse(GSObject response);

		/// <summary>Offline, no connection comes back to resend a durable request on.</summary>
		public TRequest SetDurable(bool durable)
		{
			return (TRequest)this;
		}

		public void Send(Action<TResponse> callback)
		{
			var response = (TResponse)BuildResponse(GS.Send(request));
			if (callback != null) callback(response);
		}
	}

	public class GSTypedResponse
	{
		protected GSData response;

		public GSTypedResponse(GSData response)
		{
			this.response = response;
		}

		public bool HasErrors { get { return response.ContainsKey("error"); } }

		public GSData ScriptData { get { return response.GetGSData("scriptData"); } }

		public IDictionary<string, object> JSONData { get { return response.BaseData; } }
	}
}
