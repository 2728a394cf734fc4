/*
 * Loads localized tips into a static list and picks one at random.
 */
using System;
using System.Collections.Generic;

public class FTipManager
{
	public static bool Init()
	{
		bool check = true;
		int id = 0;

		while (check)
		{
			// Keys are zero-padded to four digits, so id 7 gives 'Tip.0007'. Loading stops at the
			// first key with no valid text, so a gap in the numbering ends the list.
			string tipKey = "Tip." + string.Format("{0:D4}", id);

			string tipDetails = FLoc.GetString(tipKey, true);

			// Check for end of file.
			if (FCoreUtil.Valid(tipDetails) == false)
				break;

			FTip tip = new FTip(mTips.Count);
			tip.Name = tipKey;
			tip.Details = tipDetails;

			mTips.Add(tip);

			++id;
		}

		return true;
	}

	public static FTip GetRandomTip()
	{
		if (mTips.Count == 0)
			return null;

		int randomIndex = FRandom.Generic.RangeIntExclusive(0, mTips.Count);

		return mTips[randomIndex];
	}

	protected static List<FTip> mTips = new List<FTip>();
}
