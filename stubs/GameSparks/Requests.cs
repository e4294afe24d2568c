// Stand-in for the GameSparks SDK's requests (GameSparks.Api.Requests), only those and the setters
// the game calls. A stand-in: each setter writes its attribute; Send answers with an error (offline).
using GameSparks.Core;
using GameSparks.Api.Responses;

namespace GameSparks.Api.Requests
{
	public class RegistrationRequest : GSTypedRequest<RegistrationRequest, RegistrationResponse>
	{
		public RegistrationRequest() : base("RegistrationRequest") {}

		protected override GSTypedResponse BuildResponse(GSObject response) { return new RegistrationResponse(response); }

		public RegistrationRequest SetDisplayName(string displayName) { request.AddString("displayName", displayName); return this; }

		public RegistrationRequest SetPassword(string password) { request.AddString("password", password); return this; }

		public RegistrationRequest SetUserName(string userName) { request.AddString("userName", userName); return this; }
	}

	public class AuthenticationRequest : GSTypedRequest<AuthenticationRequest, AuthenticationResponse>
	{
		public AuthenticationRequest() : base("AuthenticationRequest") {}

		protected override GSTypedResponse BuildResponse(GSObject response) { return new AuthenticationResponse(response); }

		public AuthenticationRequest SetPassword(string password) { request.AddString("password", password); return this; }

		public AuthenticationRequest SetUserName(string userName) { request.AddString("userName", userName); return this; }
	}

	/// <summary>
	/// Unlike the SDK's DeviceAuthenticationRequest, this one has no setters such as SetDeviceId or
	/// SetDeviceOS, so nothing about the device is written into the request.
	/// </summary>
	public class DeviceAuthenticationRequest : GSTypedRequest<DeviceAuthenticationRequest, AuthenticationResponse>
	{
		public DeviceAuthenticationRequest() : base("DeviceAuthenticationRequest") {}

		protected override GSTypedResponse BuildResponse(GSObject response) { return new AuthenticationResponse(response); }
	}

	public class FacebookConnectRequest : GSTypedRequest<FacebookConnectRequest, AuthenticationResponse>
	{
		public FacebookConnectRequest() : base("FacebookConnectRequest") {}

		protected override GSTypedResponse BuildResponse(GSObject response) { return new AuthenticationResponse(response); }

		public FacebookConnectRequest SetAccessToken(string accessToken) { request.AddString("accessToken", accessToken); return this; }

		public FacebookConnectRequest SetDoNotLinkToCurrentPlayer(bool doNotLinkToCurrentPlayer) { request.AddBoolean("doNotLinkToCurrentPlayer", doNotLinkToCurrentPlayer); return this; }

		public FacebookConnectRequest SetSwitchIfPossible(bool switchIfPossible) { request.AddBoolean("switchIfPossible", switchIfPossible); return this; }
	}

	public class LogEventRequest : GSTypedRequest<LogEventRequest, LogEventResponse>
	{
		public LogEventRequest() : base("LogEventRequest") {}

		protected override GSTypedResponse BuildResponse(GSObject response) { return new LogEventResponse(response); }

		public LogEventRequest SetEventKey(string eventKey) { request.AddString("eventKey", eventKey); return this; }

		public LogEventRequest SetEventAttribute(string key, string value) { request.AddString(key, value); return this; }

		public LogEventRequest SetEventAttribute(string key, long value) { request.AddNumber(key, value); return this; }
	}

	public class ListGameFriendsRequest : GSTypedRequest<ListGameFriendsRequest, ListGameFriendsResponse>
	{
		public ListGameFriendsRequest() : base("ListGameFriendsRequest") {}

		protected override GSTypedResponse BuildResponse(GSObject response) { return new ListGameFriendsResponse(response); }
	}

	public class LeaderboardDataRequest : GSTypedRequest<LeaderboardDataRequest, LeaderboardDataResponse>
	{
		public LeaderboardDataRequest() : base("LeaderboardDataRequest") {}

		protected override GSTypedResponse BuildResponse(GSObject response) { return new LeaderboardDataResponse(response); }

		public LeaderboardDataRequest SetLeaderboardShortCode(string leaderboardShortCode) { request.AddString("leaderboardShortCode", leaderboardShortCode); return this; }

		public LeaderboardDataRequest SetEntryCount(long entryCount) { request.AddNumber("entryCount", entryCount); return this; }
	}
}
