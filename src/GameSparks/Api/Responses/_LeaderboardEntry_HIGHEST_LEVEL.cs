/*
 * Leaderboard entry that adds a nullable level read from its "level" number field.
 */
using GameSparks.Core;

namespace GameSparks.Api.Responses{
	public class _LeaderboardEntry_HIGHEST_LEVEL : LeaderboardDataResponse._LeaderboardData
	{
		public _LeaderboardEntry_HIGHEST_LEVEL(GSData data) : base(data){}
		public long? level{
			get{return response.GetNumber("level");}
		}
	}
}
