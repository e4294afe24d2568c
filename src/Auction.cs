/*
 * Serializable record of one auction: seller, item, current and maximum price, level, creation and
 * bid times, and the ended, claimed and rewarded flags. SetDefault fills placeholder values and
 * returns the same instance for chaining, and ToString prints every field on its own line.
 */
using System;
using UnityEngine;

[Serializable]
public class Auction
{
	public string playerID;
	public string auctionId;
	public string itemId;
	public int price;
	public int level;
	public int priceMax;
	public long dateCreation;
	public string bidderId;
	public long dateBid;
	public bool isEnded;
	public bool isClaimed;
	public bool isRewarded;

	public Auction SetDefault()
	{
		playerID = "User";
		auctionId = "111111111";
		itemId = "table_01";
		price = 0;
		level = 1;
		priceMax = 100;
		// Unix time in seconds minus 9600, so a default auction looks as if it was created 2 hours
		// 40 minutes ago.
		dateCreation = (long)(DateTime.UtcNow - new DateTime (1970, 1, 1)).TotalSeconds - 9600;
		bidderId = "bidder id";
		dateBid = 0;
		isEnded = false;
		isClaimed = false;
		isRewarded = false;
		return this;
	}

	public override string ToString()
	{
		return
			"\n player ID : "  + playerID +
			"\n id : " + auctionId +
			"\n item id : " + itemId +
			"\n price : " + price +
			"\n level : " + level +
			"\n max price : " + priceMax +
			"\n date : " + dateCreation +
			"\n bidder id : " + bidderId +
			"\n bid date : " + dateBid +
			"\n is ended : " + isEnded +
			"\n is claimed : " + isClaimed +
			"\n is rewarded : " + isRewarded;
	}
}
