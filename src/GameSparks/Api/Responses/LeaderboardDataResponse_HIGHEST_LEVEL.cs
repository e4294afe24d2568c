/*
 * Typed view of a leaderboard data reply whose entries carry a level. Data, First and Last each
 * read one object list from the inherited response and wrap every element as a
 * _LeaderboardEntry_HIGHEST_LEVEL.
 */
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;


namespace GameSparks.Api.Responses{
	public class LeaderboardDataResponse_HIGHEST_LEVEL : LeaderboardDataResponse
	{
        public LeaderboardDataResponse_HIGHEST_LEVEL (GSData data) : base(data){}
		public GSEnumerable<_LeaderboardEntry_HIGHEST_LEVEL> Data_HIGHEST_LEVEL{
			get{return new GSEnumerable<_LeaderboardEntry_HIGHEST_LEVEL>(response.GetObjectList("data"), (data) => {
				return new _LeaderboardEntry_HIGHEST_LEVEL(data);
			});}
		}
		/// <summary>
		/// First and Last read the "first" and "last" keys, with the same per-element wrapping and
		/// the same fresh enumerable on each get as Data.
		/// </summary>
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
