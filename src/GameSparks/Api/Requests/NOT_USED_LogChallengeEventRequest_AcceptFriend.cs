/*
 * Builds one request type per event key, all sent under the request name
 * "LogChallengeEventRequest" and all answered with a LogChallengeEventResponse. Each constructor
 * passes that name to GSTypedRequest and writes a fixed "eventKey" string into the inherited
 * request data, so the class you pick decides which event is logged. Setters add more named fields
 * to the same request data and return the instance, so calls can be chained in any order.
 * BuildResponse is each class's override for turning the raw GSObject reply into the typed
 * response, and its body is the same in every class here.
 */
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;

namespace GameSparks.Api.Requests{
	
	/// <summary>
	/// Beyond its event key, this class sends up to four fields: the challenge instance ID,
	/// REQUEST_ID, ITEM_ID and LEVEL. Nothing in the class checks that any setter was called before
	/// the request is used.
	/// </summary>
	public class LogChallengeEventRequest_CREATE_REQUEST : GSTypedRequest<LogChallengeEventRequest_CREATE_REQUEST,LogChallengeEventResponse>
	{
		/// <summary>
		/// The base constructor gets the request name that every class in this file shares. Only
		/// the event key written next tells the classes apart in the request data.
		/// </summary>
		public LogChallengeEventRequest_CREATE_REQUEST() : base("LogChallengeEventRequest")
		{
			request.AddString("eventKey", "CREATE_REQUEST");
		}
		
		/// <summary>
		/// The base type calls this override to build the reply object. The reply is converted to
		/// GSData and wrapped in LogChallengeEventResponse, which matches the second generic
		/// argument given to GSTypedRequest.
		/// </summary>
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new LogChallengeEventResponse((GSData)response);
		}
		
		/// <summary>
		/// Stores the value under "challengeInstanceId". Every class in this file has this setter
		/// with the same key, so the same ID can be attached whatever event is logged.
		/// </summary>
		public LogChallengeEventRequest_CREATE_REQUEST SetChallengeInstanceId(string challengeInstanceId)
		{
			request.AddString("challengeInstanceId", challengeInstanceId);
			// Returning this lets calls chain. For example, new
			// LogChallengeEventRequest_CREATE_REQUEST().SetChallengeInstanceId("c1").Set_LEVEL(3)
			// leaves eventKey "CREATE_REQUEST", challengeInstanceId "c1" and LEVEL 3 in the
			// request data.
			return this;
		}

		/// <summary>
		/// REQUEST_ID is sent as a string with no format check here. FULFILL_REQUEST writes the
		/// same key with the same type.
		/// </summary>
		public LogChallengeEventRequest_CREATE_REQUEST Set_REQUEST_ID(string value)
		{
			request.AddString("REQUEST_ID", value);
			return this;
		}

		/// <summary>
		/// ID predmetu ktory chceme poziadat | None
		/// </summary>

		public LogChallengeEventRequest_CREATE_REQUEST Set_ITEM_ID(string value)
		{
			request.AddString("ITEM_ID", value);
			return this;
		}

		/// <summary>
		/// Level chary hraca | None
		/// </summary>

		public LogChallengeEventRequest_CREATE_REQUEST Set_LEVEL(long value)
		{
			// LEVEL goes in through AddNumber, so it is numeric in the request data rather than
			// text. This class applies no range check, so zero or a negative long is passed on as
			// given.
			request.AddNumber("LEVEL", value);
			return this;
		}
	}
	
	/// <summary>
	/// Beyond the event key, this class carries only the challenge instance ID and REQUEST_ID.
	/// </summary>
	public class LogChallengeEventRequest_FULFILL_REQUEST : GSTypedRequest<LogChallengeEventRequest_FULFILL_REQUEST,LogChallengeEventResponse>
	{
		public LogChallengeEventRequest_FULFILL_REQUEST() : base("LogChallengeEventRequest")
		{
			request.AddString("eventKey", "FULFILL_REQUEST");
		}
		
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new LogChallengeEventResponse((GSData)response);
		}
		
		public LogChallengeEventRequest_FULFILL_REQUEST SetChallengeInstanceId(string challengeInstanceId)
		{
			request.AddString("challengeInstanceId", challengeInstanceId);
			return this;
		}

		public LogChallengeEventRequest_FULFILL_REQUEST Set_REQUEST_ID(string value)
		{
			request.AddString("REQUEST_ID", value);
			return this;
		}
	}
	
	/// <summary>
	/// Its one field of its own is the numeric LEVEL, written under the same uppercase key that
	/// CREATE_REQUEST and SAVE_PLAYER use.
	/// </summary>
	public class LogChallengeEventRequest_GET_AUCTIONS : GSTypedRequest<LogChallengeEventRequest_GET_AUCTIONS,LogChallengeEventResponse>
	{
		public LogChallengeEventRequest_GET_AUCTIONS() : base("LogChallengeEventRequest")
		{
			request.AddString("eventKey", "GET_AUCTIONS");
		}
		
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new LogChallengeEventResponse((GSData)response);
		}
		
		public LogChallengeEventRequest_GET_AUCTIONS SetChallengeInstanceId(string challengeInstanceId)
		{
			request.AddString("challengeInstanceId", challengeInstanceId);
			return this;
		}

		/// <summary>
		/// Level charakteru.  | None
		/// </summary>

		public LogChallengeEventRequest_GET_AUCTIONS Set_LEVEL(long value)
		{
			request.AddNumber("LEVEL", value);
			return this;
		}
	}
	
	/// <summary>
	/// Adds a single string field, FB_ID, next to the challenge ID.
	/// </summary>
	public class LogChallengeEventRequest_GET_FRIEND_FB : GSTypedRequest<LogChallengeEventRequest_GET_FRIEND_FB,LogChallengeEventResponse>
	{
		public LogChallengeEventRequest_GET_FRIEND_FB() : base("LogChallengeEventRequest")
		{
			request.AddString("eventKey", "GET_FRIEND_FB");
		}
		
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new LogChallengeEventResponse((GSData)response);
		}
		
		public LogChallengeEventRequest_GET_FRIEND_FB SetChallengeInstanceId(string challengeInstanceId)
		{
			request.AddString("challengeInstanceId", challengeInstanceId);
			return this;
		}

		/// <summary>
		/// FB id kamarata  | None
		/// </summary>

		public LogChallengeEventRequest_GET_FRIEND_FB Set_FB_ID(string value)
		{
			request.AddString("FB_ID", value);
			return this;
		}
	}
	
	/// <summary>
	/// USER_ID is the only extra field. It is a plain string key, separate from
	/// challengeInstanceId.
	/// </summary>
	public class LogChallengeEventRequest_GET_PLAYER : GSTypedRequest<LogChallengeEventRequest_GET_PLAYER,LogChallengeEventResponse>
	{
		public LogChallengeEventRequest_GET_PLAYER() : base("LogChallengeEventRequest")
		{
			request.AddString("eventKey", "GET_PLAYER");
		}
		
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new LogChallengeEventResponse((GSData)response);
		}
		
		public LogChallengeEventRequest_GET_PLAYER SetChallengeInstanceId(string challengeInstanceId)
		{
			request.AddString("challengeInstanceId", challengeInstanceId);
			return this;
		}

		/// <summary>
		/// GS user ID | None
		/// </summary>

		public LogChallengeEventRequest_GET_PLAYER Set_USER_ID(string value)
		{
			request.AddString("USER_ID", value);
			return this;
		}
	}
	
	/// <summary>
	/// Like the three classes after it and TEST, this class adds no field of its own. The event key
	/// and the challenge ID are all it can send.
	/// </summary>
	public class LogChallengeEventRequest_GET_PLAYER_AUCTIONS : GSTypedRequest<LogChallengeEventRequest_GET_PLAYER_AUCTIONS,LogChallengeEventResponse>
	{
		public LogChallengeEventRequest_GET_PLAYER_AUCTIONS() : base("LogChallengeEventRequest")
		{
			request.AddString("eventKey", "GET_PLAYER_AUCTIONS");
		}
		
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new LogChallengeEventResponse((GSData)response);
		}
		
		public LogChallengeEventRequest_GET_PLAYER_AUCTIONS SetChallengeInstanceId(string challengeInstanceId)
		{
			request.AddString("challengeInstanceId", challengeInstanceId);
			return this;
		}
	}
	
	public class LogChallengeEventRequest_GET_PLAYER_REQUESTS : GSTypedRequest<LogChallengeEventRequest_GET_PLAYER_REQUESTS,LogChallengeEventResponse>
	{
		public LogChallengeEventRequest_GET_PLAYER_REQUESTS() : base("LogChallengeEventRequest")
		{
			request.AddString("eventKey", "GET_PLAYER_REQUESTS");
		}
		
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new LogChallengeEventResponse((GSData)response);
		}
		
		public LogChallengeEventRequest_GET_PLAYER_REQUESTS SetChallengeInstanceId(string challengeInstanceId)
		{
			request.AddString("challengeInstanceId", challengeInstanceId);
			return this;
		}
	}
	
	public class LogChallengeEventRequest_GET_REQUESTS_FB : GSTypedRequest<LogChallengeEventRequest_GET_REQUESTS_FB,LogChallengeEventResponse>
	{
		public LogChallengeEventRequest_GET_REQUESTS_FB() : base("LogChallengeEventRequest")
		{
			request.AddString("eventKey", "GET_REQUESTS_FB");
		}
		
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new LogChallengeEventResponse((GSData)response);
		}
		
		public LogChallengeEventRequest_GET_REQUESTS_FB SetChallengeInstanceId(string challengeInstanceId)
		{
			request.AddString("challengeInstanceId", challengeInstanceId);
			return this;
		}
	}
	
	public class LogChallengeEventRequest_GET_SUBSCRIBED_AUCTIONS : GSTypedRequest<LogChallengeEventRequest_GET_SUBSCRIBED_AUCTIONS,LogChallengeEventResponse>
	{
		public LogChallengeEventRequest_GET_SUBSCRIBED_AUCTIONS() : base("LogChallengeEventRequest")
		{
			request.AddString("eventKey", "GET_SUBSCRIBED_AUCTIONS");
		}
		
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new LogChallengeEventResponse((GSData)response);
		}
		
		public LogChallengeEventRequest_GET_SUBSCRIBED_AUCTIONS SetChallengeInstanceId(string challengeInstanceId)
		{
			request.AddString("challengeInstanceId", challengeInstanceId);
			return this;
		}
	}
	
	/// <summary>
	/// Its one field of its own is a numeric level. The key spelling is different here from the
	/// other classes, as the setter shows.
	/// </summary>
	public class LogChallengeEventRequest_LEADERBOARD_LVL : GSTypedRequest<LogChallengeEventRequest_LEADERBOARD_LVL,LogChallengeEventResponse>
	{
		public LogChallengeEventRequest_LEADERBOARD_LVL() : base("LogChallengeEventRequest")
		{
			request.AddString("eventKey", "LEADERBOARD_LVL");
		}
		
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new LogChallengeEventResponse((GSData)response);
		}
		
		public LogChallengeEventRequest_LEADERBOARD_LVL SetChallengeInstanceId(string challengeInstanceId)
		{
			request.AddString("challengeInstanceId", challengeInstanceId);
			return this;
		}

		/// <summary>
		/// Level charakteru | None
		/// </summary>

		public LogChallengeEventRequest_LEADERBOARD_LVL Set_level(long value)
		{
			// The key is lowercase "level", while the other classes write "LEVEL". These are
			// different strings, so changing either spelling changes the field name that goes into
			// the request data.
			request.AddNumber("level", value);
			return this;
		}
	}
	
	/// <summary>
	/// AUCTION_ID is its one extra string field, next to the challenge ID.
	/// </summary>
	public class LogChallengeEventRequest_REWARD_AUCTION : GSTypedRequest<LogChallengeEventRequest_REWARD_AUCTION,LogChallengeEventResponse>
	{
		public LogChallengeEventRequest_REWARD_AUCTION() : base("LogChallengeEventRequest")
		{
			request.AddString("eventKey", "REWARD_AUCTION");
		}
		
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new LogChallengeEventResponse((GSData)response);
		}
		
		public LogChallengeEventRequest_REWARD_AUCTION SetChallengeInstanceId(string challengeInstanceId)
		{
			request.AddString("challengeInstanceId", challengeInstanceId);
			return this;
		}

		/// <summary>
		/// ID Auctionu | None
		/// </summary>

		public LogChallengeEventRequest_REWARD_AUCTION Set_AUCTION_ID(string value)
		{
			request.AddString("AUCTION_ID", value);
			return this;
		}
	}
	
	/// <summary>
	/// Gathers player state into one request. LEVEL, EXP, GOLD, HARDCURRANCY and DIALOGUEID go
	/// through AddNumber, nested GSData values go through AddObject, and the time-like fields go
	/// through AddString. No setter is required, so a request built with only some of them carries
	/// only those keys besides eventKey.
	/// </summary>
	public class LogChallengeEventRequest_SAVE_PLAYER : GSTypedRequest<LogChallengeEventRequest_SAVE_PLAYER,LogChallengeEventResponse>
	{
		public LogChallengeEventRequest_SAVE_PLAYER() : base("LogChallengeEventRequest")
		{
			request.AddString("eventKey", "SAVE_PLAYER");
		}
		
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new LogChallengeEventResponse((GSData)response);
		}
		
		public LogChallengeEventRequest_SAVE_PLAYER SetChallengeInstanceId(string challengeInstanceId)
		{
			request.AddString("challengeInstanceId", challengeInstanceId);
			return this;
		}

		/// <summary>
		/// Level chary  | None
		/// </summary>

		public LogChallengeEventRequest_SAVE_PLAYER Set_LEVEL(long value)
		{
			request.AddNumber("LEVEL", value);
			return this;
		}

		/// <summary>
		/// Skusenosti chary  | None
		/// </summary>

		public LogChallengeEventRequest_SAVE_PLAYER Set_EXP(long value)
		{
			request.AddNumber("EXP", value);
			return this;
		}

		/// <summary>
		/// Zlato chary  | None
		/// </summary>

		public LogChallengeEventRequest_SAVE_PLAYER Set_GOLD(long value)
		{
			request.AddNumber("GOLD", value);
			return this;
		}

		/// <summary>
		/// Itemy charakteru  | None
		/// </summary>

		public LogChallengeEventRequest_SAVE_PLAYER Set_ITEMS_STORAGE(GSData value)
		{
			// The storage value is nested under its key as a GSData object. Its inner layout is
			// whatever the caller built, because this class never inspects it.
			request.AddObject("ITEMS_STORAGE", value);
			return this;
		}

		/// <summary>
		/// Itemy v kolekciach charakteru  | None
		/// </summary>

		public LogChallengeEventRequest_SAVE_PLAYER Set_COLLECTIONS_STORAGE(GSData value)
		{
			request.AddObject("COLLECTIONS_STORAGE", value);
			return this;
		}

		/// <summary>
		/// Itemy vylosovane z kolekcii getrnuty charakterom | None
		/// </summary>

		public LogChallengeEventRequest_SAVE_PLAYER Set_COLLECTIONS_CLAIMED(GSData value)
		{
			request.AddObject("COLLECTIONS_CLAIMED", value);
			return this;
		}

		/// <summary>
		/// Achievmenty charakteru  | None
		/// </summary>

		public LogChallengeEventRequest_SAVE_PLAYER Set_ACHIEVEMENTS(GSData value)
		{
			request.AddObject("ACHIEVEMENTS", value);
			return this;
		}

		/// <summary>
		/// Hard Currency charakterua | None
		/// </summary>

		public LogChallengeEventRequest_SAVE_PLAYER Set_HARDCURRANCY(long value)
		{
			// The key string is used exactly as written. Any change to it changes the field name
			// sent.
			request.AddNumber("HARDCURRANCY", value);
			return this;
		}

		public LogChallengeEventRequest_SAVE_PLAYER Set_COMPLETEDDIALOGUES(GSData value)
		{
			request.AddObject("COMPLETEDDIALOGUES", value);
			return this;
		}
		public LogChallengeEventRequest_SAVE_PLAYER Set_TIMEFROMLASTDIALOGUE(string value)
		{
			// TIMEFROMLASTDIALOGUE is a string field, so its format is left to the caller. Nothing
			// here parses or validates it.
			request.AddString("TIMEFROMLASTDIALOGUE", value);
			return this;
		}

		public LogChallengeEventRequest_SAVE_PLAYER Set_DIALOGUEID(long value)
		{
			request.AddNumber("DIALOGUEID", value);
			return this;
		}
		/// <summary>
		/// FINISHEDQUESTS and CURRENTQUESTS are separate nested objects. This class does not keep
		/// them consistent with each other.
		/// </summary>
		public LogChallengeEventRequest_SAVE_PLAYER Set_FINISHEDQUESTS(GSData value)
		{
			request.AddObject("FINISHEDQUESTS", value);
			return this;
		}
		public LogChallengeEventRequest_SAVE_PLAYER Set_CURRENTQUESTS(GSData value)
		{
			request.AddObject("CURRENTQUESTS", value);
			return this;
		}
		/// <summary>
		/// LASTLOGIN is also sent as a string, with no format imposed here.
		/// </summary>
		public LogChallengeEventRequest_SAVE_PLAYER Set_LASTLOGIN(string value)
		{
			request.AddString("LASTLOGIN", value);
			return this;
		}
		public LogChallengeEventRequest_SAVE_PLAYER Set_QUESTANALITICS(GSData value)
		{
			request.AddObject("QUESTANALITICS", value);
			return this;
		}
	}
	
	/// <summary>
	/// Sends only its event key and, if set, the challenge ID.
	/// </summary>
	public class LogChallengeEventRequest_TEST : GSTypedRequest<LogChallengeEventRequest_TEST,LogChallengeEventResponse>
	{
		public LogChallengeEventRequest_TEST() : base("LogChallengeEventRequest")
		{
			request.AddString("eventKey", "TEST");
		}
		
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new LogChallengeEventResponse((GSData)response);
		}
		
		public LogChallengeEventRequest_TEST SetChallengeInstanceId(string challengeInstanceId)
		{
			request.AddString("challengeInstanceId", challengeInstanceId);
			return this;
		}
	}
}
