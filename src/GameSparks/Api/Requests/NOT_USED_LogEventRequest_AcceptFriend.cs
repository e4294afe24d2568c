/*
 * Holds one request type per event key, like the LogChallengeEventRequest classes, but each one
 * passes "LogEventRequest" to GSTypedRequest and wraps replies in LogEventResponse. None of these
 * classes has a SetChallengeInstanceId setter, so no challenge ID field can be attached.
 * LOAD_PLAYER appears only in this set. The flow is the same as in the challenge set: the
 * constructor stores the fixed "eventKey", setters add named fields to the inherited request data
 * and return the instance for chaining, and BuildResponse converts the raw GSObject to GSData
 * before wrapping it.
 */
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;

namespace GameSparks.Api.Requests{
	
	/// <summary>
	/// Sends REQUEST_ID, ITEM_ID and LEVEL under the CREATE_REQUEST key. Any of them may be left
	/// unset, since the class checks nothing before use.
	/// </summary>
	public class LogEventRequest_CREATE_REQUEST : GSTypedRequest<LogEventRequest_CREATE_REQUEST,LogEventResponse>
	{
		/// <summary>
		/// The request name passed here is shared by every class in this file. The event key stored
		/// next is what selects the event.
		/// </summary>
		public LogEventRequest_CREATE_REQUEST() : base("LogEventRequest")
		{
			request.AddString("eventKey", "CREATE_REQUEST");
		}
		
		/// <summary>
		/// This override is the hook the base type uses to build the typed reply. The GSObject is
		/// converted to GSData and wrapped in LogEventResponse, matching the second generic
		/// argument.
		/// </summary>
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new LogEventResponse((GSData)response);
		}
		
		public LogEventRequest_CREATE_REQUEST Set_REQUEST_ID(string value)
		{
			request.AddString("REQUEST_ID", value);
			// Returning the instance allows chaining. For example, new
			// LogEventRequest_CREATE_REQUEST().Set_REQUEST_ID("r1").Set_ITEM_ID("i2") leaves
			// eventKey, REQUEST_ID "r1" and ITEM_ID "i2" in the request data.
			return this;
		}

		/// <summary>
		/// ID predmetu ktory chceme poziadat | None
		/// </summary>

		public LogEventRequest_CREATE_REQUEST Set_ITEM_ID(string value)
		{
			request.AddString("ITEM_ID", value);
			return this;
		}

		/// <summary>
		/// Level chary hraca | None
		/// </summary>

		public LogEventRequest_CREATE_REQUEST Set_LEVEL(long value)
		{
			// The value is stored as a number through AddNumber, with no range check, so zero and
			// negative values pass as given.
			request.AddNumber("LEVEL", value);
			return this;
		}
	}
	
	/// <summary>
	/// Its only field is the string REQUEST_ID, the same key CREATE_REQUEST writes.
	/// </summary>
	public class LogEventRequest_FULFILL_REQUEST : GSTypedRequest<LogEventRequest_FULFILL_REQUEST,LogEventResponse>
	{
		public LogEventRequest_FULFILL_REQUEST() : base("LogEventRequest")
		{
			request.AddString("eventKey", "FULFILL_REQUEST");
		}
		
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new LogEventResponse((GSData)response);
		}
		
		public LogEventRequest_FULFILL_REQUEST Set_REQUEST_ID(string value)
		{
			request.AddString("REQUEST_ID", value);
			return this;
		}
	}
	
	/// <summary>
	/// LEVEL is numeric here, under the uppercase key also used by CREATE_REQUEST and SAVE_PLAYER.
	/// </summary>
	public class LogEventRequest_GET_AUCTIONS : GSTypedRequest<LogEventRequest_GET_AUCTIONS,LogEventResponse>
	{
		public LogEventRequest_GET_AUCTIONS() : base("LogEventRequest")
		{
			request.AddString("eventKey", "GET_AUCTIONS");
		}
		
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new LogEventResponse((GSData)response);
		}
		
		/// <summary>
		/// Level charakteru.  | None
		/// </summary>

		public LogEventRequest_GET_AUCTIONS Set_LEVEL(long value)
		{
			request.AddNumber("LEVEL", value);
			return this;
		}
	}
	
	/// <summary>
	/// FB_ID is its one string field.
	/// </summary>
	public class LogEventRequest_GET_FRIEND_FB : GSTypedRequest<LogEventRequest_GET_FRIEND_FB,LogEventResponse>
	{
		public LogEventRequest_GET_FRIEND_FB() : base("LogEventRequest")
		{
			request.AddString("eventKey", "GET_FRIEND_FB");
		}
		
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new LogEventResponse((GSData)response);
		}
		
		/// <summary>
		/// FB id kamarata  | None
		/// </summary>

		public LogEventRequest_GET_FRIEND_FB Set_FB_ID(string value)
		{
			request.AddString("FB_ID", value);
			return this;
		}
	}
	
	/// <summary>
	/// USER_ID is its one string field.
	/// </summary>
	public class LogEventRequest_GET_PLAYER : GSTypedRequest<LogEventRequest_GET_PLAYER,LogEventResponse>
	{
		public LogEventRequest_GET_PLAYER() : base("LogEventRequest")
		{
			request.AddString("eventKey", "GET_PLAYER");
		}
		
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new LogEventResponse((GSData)response);
		}
		
		/// <summary>
		/// GS user ID | None
		/// </summary>

		public LogEventRequest_GET_PLAYER Set_USER_ID(string value)
		{
			request.AddString("USER_ID", value);
			return this;
		}
	}
	
	/// <summary>
	/// This class and the next two add no field. Only the event key is sent.
	/// </summary>
	public class LogEventRequest_GET_PLAYER_AUCTIONS : GSTypedRequest<LogEventRequest_GET_PLAYER_AUCTIONS,LogEventResponse>
	{
		public LogEventRequest_GET_PLAYER_AUCTIONS() : base("LogEventRequest")
		{
			request.AddString("eventKey", "GET_PLAYER_AUCTIONS");
		}
		
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new LogEventResponse((GSData)response);
		}
	}
	
	public class LogEventRequest_GET_PLAYER_REQUESTS : GSTypedRequest<LogEventRequest_GET_PLAYER_REQUESTS,LogEventResponse>
	{
		public LogEventRequest_GET_PLAYER_REQUESTS() : base("LogEventRequest")
		{
			request.AddString("eventKey", "GET_PLAYER_REQUESTS");
		}
		
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new LogEventResponse((GSData)response);
		}
	}
	
	public class LogEventRequest_GET_REQUESTS_FB : GSTypedRequest<LogEventRequest_GET_REQUESTS_FB,LogEventResponse>
	{
		public LogEventRequest_GET_REQUESTS_FB() : base("LogEventRequest")
		{
			request.AddString("eventKey", "GET_REQUESTS_FB");
		}
		
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new LogEventResponse((GSData)response);
		}
	}
	
	/// <summary>
	/// Sends nothing but its event key.
	/// </summary>
	public class LogEventRequest_GET_SUBSCRIBED_AUCTIONS : GSTypedRequest<LogEventRequest_GET_SUBSCRIBED_AUCTIONS,LogEventResponse>
	{
		public LogEventRequest_GET_SUBSCRIBED_AUCTIONS() : base("LogEventRequest")
		{
			request.AddString("eventKey", "GET_SUBSCRIBED_AUCTIONS");
		}
		
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new LogEventResponse((GSData)response);
		}
	}
	
	public class LogEventRequest_LEADERBOARD_LVL : GSTypedRequest<LogEventRequest_LEADERBOARD_LVL,LogEventResponse>
	{
		public LogEventRequest_LEADERBOARD_LVL() : base("LogEventRequest")
		{
			request.AddString("eventKey", "LEADERBOARD_LVL");
		}
		
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new LogEventResponse((GSData)response);
		}
		
		/// <summary>
		/// Level charakteru | None
		/// </summary>

		public LogEventRequest_LEADERBOARD_LVL Set_level(long value)
		{
			// The lowercase "level" key differs from the "LEVEL" used elsewhere in this file.
			// Renaming either one changes the field name written into the request data.
			request.AddNumber("level", value);
			return this;
		}
	}
	
	/// <summary>
	/// This event key has no counterpart among the challenge classes, and it takes no fields.
	/// </summary>
	public class LogEventRequest_LOAD_PLAYER : GSTypedRequest<LogEventRequest_LOAD_PLAYER,LogEventResponse>
	{
		public LogEventRequest_LOAD_PLAYER() : base("LogEventRequest")
		{
			request.AddString("eventKey", "LOAD_PLAYER");
		}
		
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new LogEventResponse((GSData)response);
		}
	}
	
	/// <summary>
	/// AUCTION_ID is its one string field.
	/// </summary>
	public class LogEventRequest_REWARD_AUCTION : GSTypedRequest<LogEventRequest_REWARD_AUCTION,LogEventResponse>
	{
		public LogEventRequest_REWARD_AUCTION() : base("LogEventRequest")
		{
			request.AddString("eventKey", "REWARD_AUCTION");
		}
		
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new LogEventResponse((GSData)response);
		}
		
		/// <summary>
		/// ID Auctionu | None
		/// </summary>

		public LogEventRequest_REWARD_AUCTION Set_AUCTION_ID(string value)
		{
			request.AddString("AUCTION_ID", value);
			return this;
		}
	}
	
	/// <summary>
	/// Packs player state into one request: numbers through AddNumber, nested GSData through
	/// AddObject and time-like values through AddString. Only the setters that are called add keys.
	/// </summary>
	public class LogEventRequest_SAVE_PLAYER : GSTypedRequest<LogEventRequest_SAVE_PLAYER,LogEventResponse>
	{
		public LogEventRequest_SAVE_PLAYER() : base("LogEventRequest")
		{
			request.AddString("eventKey", "SAVE_PLAYER");
		}
		
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new LogEventResponse((GSData)response);
		}

		/// <summary>
		/// Level chary  | None
		/// </summary>

		public LogEventRequest_SAVE_PLAYER Set_LEVEL(long value)
		{
			// For example, Set_LEVEL(5).Set_GOLD(100) on a new instance yields eventKey
			// "SAVE_PLAYER", LEVEL 5 and GOLD 100, and no other keys.
			request.AddNumber("LEVEL", value);
			return this;
		}

		/// <summary>
		/// Skusenosti chary  | None
		/// </summary>

		public LogEventRequest_SAVE_PLAYER Set_EXP(long value)
		{
			request.AddNumber("EXP", value);
			return this;
		}

		/// <summary>
		/// Zlato chary  | None
		/// </summary>

		public LogEventRequest_SAVE_PLAYER Set_GOLD(long value)
		{
			request.AddNumber("GOLD", value);
			return this;
		}

		/// <summary>
		/// Itemy charakteru  | None
		/// </summary>

		public LogEventRequest_SAVE_PLAYER Set_ITEMS_STORAGE(GSData value)
		{
			// The nested object is passed on as the caller built it. Its contents are not checked
			// here.
			request.AddObject("ITEMS_STORAGE", value);
			return this;
		}

		/// <summary>
		/// Itemy v kolekciach charakteru  | None
		/// </summary>

		public LogEventRequest_SAVE_PLAYER Set_COLLECTIONS_STORAGE(GSData value)
		{
			request.AddObject("COLLECTIONS_STORAGE", value);
			return this;
		}

		/// <summary>
		/// Itemy vylosovane z kolekcii getrnuty charakterom | None
		/// </summary>

		public LogEventRequest_SAVE_PLAYER Set_COLLECTIONS_CLAIMED(GSData value)
		{
			request.AddObject("COLLECTIONS_CLAIMED", value);
			return this;
		}

		/// <summary>
		/// Achievmenty charakteru  | None
		/// </summary>

		public LogEventRequest_SAVE_PLAYER Set_ACHIEVEMENTS(GSData value)
		{
			request.AddObject("ACHIEVEMENTS", value);
			return this;
		}

		/// <summary>
		/// Hard Currency charakterua | None
		/// </summary>

		public LogEventRequest_SAVE_PLAYER Set_HARDCURRANCY(long value)
		{
			request.AddNumber("HARDCURRANCY", value);
			return this;
		}

		public LogEventRequest_SAVE_PLAYER Set_COMPLETEDDIALOGUES(GSData value)
		{
			request.AddObject("COMPLETEDDIALOGUES", value);
			return this;
		}
		/// <summary>
		/// TIMEFROMLASTDIALOGUE and LASTLOGIN are strings, so their format is entirely up to the
		/// caller.
		/// </summary>
		public LogEventRequest_SAVE_PLAYER Set_TIMEFROMLASTDIALOGUE(string value)
		{
			request.AddString("TIMEFROMLASTDIALOGUE", value);
			return this;
		}

		public LogEventRequest_SAVE_PLAYER Set_DIALOGUEID(long value)
		{
			request.AddNumber("DIALOGUEID", value);
			return this;
		}
		public LogEventRequest_SAVE_PLAYER Set_FINISHEDQUESTS(GSData value)
		{
			request.AddObject("FINISHEDQUESTS", value);
			return this;
		}
		public LogEventRequest_SAVE_PLAYER Set_CURRENTQUESTS(GSData value)
		{
			request.AddObject("CURRENTQUESTS", value);
			return this;
		}
		public LogEventRequest_SAVE_PLAYER Set_LASTLOGIN(string value)
		{
			request.AddString("LASTLOGIN", value);
			return this;
		}
		public LogEventRequest_SAVE_PLAYER Set_QUESTANALITICS(GSData value)
		{
			request.AddObject("QUESTANALITICS", value);
			return this;
		}
	}
	
	/// <summary>
	/// Sends its event key and nothing else.
	/// </summary>
	public class LogEventRequest_TEST : GSTypedRequest<LogEventRequest_TEST,LogEventResponse>
	{
		public LogEventRequest_TEST() : base("LogEventRequest")
		{
			request.AddString("eventKey", "TEST");
		}
		
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new LogEventResponse((GSData)response);
		}
	}
}
