/*
 * Typed view of an around-me leaderboard reply whose entries carry a level. Each property reads
 * one object list from the inherited response data and maps each element through a lambda into
 * _LeaderboardEntry_HIGHEST_LEVEL.
 */
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;

namespace GameSparks.Api.Responses{
	public class AroundMeLeaderboardResponse_HIGHEST_LEVEL : AroundMeLeaderboardResponse
	{
		public AroundMeLeaderboardResponse_HIGHEST_LEVEL(GSData data) : base(data){}
		
		public GSEnumerable<_LeaderboardEntry_HIGHEST_LEVEL> Data_HIGHEST_LEVEL{
			// A new enumerable is built on every get, so each read goes back to the underlying
			// "data" list instead of reusing an earlier result.
			get{return new GSEnumerable<_LeaderboardEntry_HIGHEST_LEVEL>(response.GetObjectList("data"), (data) => {
				return new _LeaderboardEntry_HIGHEST_LEVEL(data);
			});}
		}
		public GSEnumerable<_LeaderboardEntry_HIGHEST_LEVEL> First_HIGHEST_LEVEL{
			get{return new GSEnumerable<_LeaderboardEntry_HIGHEST_LEVEL>(response.GetObjectList("first"), (data) => {
				return new _LeaderboardEntry_HIGHEST_LEVEL(data);
			});}
		}
		public GSEnumerable<_LeaderboardEntry_HIGHEST_LEVEL> Last_HIGHEST_LEVEL{
			get{return new GSEnumerable<_LeaderboardEntry_HIGHEST_LEVEL>(response.GetObjectList("last"), (data) => {
				return new _LeaderboardEntry_HIGHEST_LEVEL(data);
			});}
		}
	}
}
