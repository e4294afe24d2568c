// Stand-in for the GameSparks SDK's responses (GameSparks.Api.Responses): typed views over the
// answer's GSData with the members the game reads. A stand-in; offline every answer is an error.
using GameSparks.Core;

namespace GameSparks.Api.Responses
{
	public class RegistrationResponse : GSTypedResponse
	{
		public RegistrationResponse(GSData data) : base(data) {}
	}

	public class AuthenticationResponse : GSTypedResponse
	{
		public AuthenticationResponse(GSData data) : base(data) {}

		public string UserId { get { return response.GetString("userId"); } }

		public string DisplayName { get { return response.GetString("displayName"); } }

		public bool? NewPlayer { get { return response.GetBoolean("newPlayer"); } }
	}

	public class LogEventResponse : GSTypedResponse
	{
		public LogEventResponse(GSData data) : base(data) {}
	}

	public class LogChallengeEventResponse : GSTypedResponse
	{
		public LogChallengeEventResponse(GSData data) : base(data) {}
	}

	public class ListGameFriendsResponse : GSTypedResponse
	{
		public ListGameFriendsResponse(GSData data) : base(data) {}

		public GSEnumerable<_Player> Friends
		{
			get { return new GSEnumerable<_Player>(response.GetObjectList("friends"), data => new _Player(data)); }
		}

		public class _Player : GSTypedResponse
		{
			public _Player(GSData data) : base(data) {}

			public string Id { get { return response.GetString("id"); } }

			public string DisplayName { get { return response.GetString("displayName"); } }

			public GSData ExternalIds { get { return response.GetGSData("externalIds"); } }
		}
	}

	public class LeaderboardDataResponse : GSTypedResponse
	{
		public LeaderboardDataResponse(GSData data) : base(data) {}

		public GSEnumerable<_LeaderboardData> Data
		{
			get { return new GSEnumerable<_LeaderboardData>(response.GetObjectList("data"), data => new _LeaderboardData(data)); }
		}

		public class _LeaderboardData : GSTypedResponse
		{
			public _LeaderboardData(GSData data) : base(data) {}

			public string UserId { get { return response.GetString("userId"); } }

			public string UserName { get { return response.GetString("userName"); } }

			public string When { get { return response.GetString("when"); } }

			public string City { get { return response.GetString("city"); } }

			public string Country { get { return response.GetString("country"); } }

			public long? Rank { get { return response.GetNumber("rank"); } }
		}
	}

	public class AroundMeLeaderboardResponse : GSTypedResponse
	{
		public AroundMeLeaderboardResponse(GSData data) : base(data) {}
	}
}
