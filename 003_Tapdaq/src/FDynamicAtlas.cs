/*
 * Keeps one texture as a grid of equal cells and copies icon images into cells on demand, evicting
 * the least recently drawn icon once every cell is taken. The constructor reads a binary index of
 * icon names and sizes and registers one FAtlasElement per icon without loading any pixels. Redraw
 * is the per-element entry point: it moves a resident icon to the front of the recency list, or
 * gets a cell from GetLRUCacheLocation and fills it with LoadEntryIntoCache. Pixel writes only
 * mark the texture dirty, and Flush uploads them.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

public class FDynamicAtlas : FAtlas
{
	protected class FDynamicAtlasEntry
	{
		public string Name;
		public long FileOffset;
		public int CompressedSize;
		public int Width;
		public int Height;

		public FAtlasElement AtlasElement;

		/// <summary>
		/// Cell coordinates in the grid, not pixels; -1 means the icon is not resident, which is
		/// the test Redraw uses.
		/// </summary>
		public int CacheX = -1;
		public int CacheY = -1;

		public LinkedListNode<FDynamicAtlasEntry> mMRUNode;

		public FDynamicAtlasEntry()
		{
		}

		public void Read(FBinReader reader)
		{
			Name          = reader.ReadString();
			FileOffset    = reader.ReadLong();
			CompressedSize= reader.ReadInt();
			Width         = reader.ReadInt();
			Height        = reader.ReadInt();
		}

		public static FDynamicAtlasEntry CreateFromReader(FBinReader reader)
		{
			FDynamicAtlasEntry entry = new FDynamicAtlasEntry();
			entry.Read(reader);

			return entry;
		}
	}

	protected Dictionary<string, FDynamicAtlasEntry>   mEntries = new Dictionary<string, FDynamicAtlasEntry>();
	/// <summary>
	/// The front holds the most recently drawn cached entry and Last holds the eviction candidate;
	/// only resident entries are in the list.
	/// </summary>
	protected LinkedList<FDynamicAtlasEntry>           mCachedEntriesInMRUOrder = new LinkedList<FDynamicAtlasEntry>();
	protected FBinReader                               mReader;

	protected int mCacheWidth;
	protected int mCacheHeight;
	protected float mCacheWidthInverse;
	protected float mCacheHeightInverse;

	protected int mCellWidth;
	protected int mCellHeight;
	protected int mNumCellsX;
	protected int mNumCellsY;
	protected Color32[] mCellBuffer;
	protected Color32[] mClearBuffer;
	protected byte[] mCellByteBuffer;
	protected Texture2D mCellTexture;
	protected bool mDirty;

	/// <summary>
	/// Next unused cell in row-major order; both become -1 once every cell has been handed out,
	/// which switches GetLRUCacheLocation to eviction.
	/// </summary>
	protected int mNextEmptyCacheX = 0;
	protected int mNextEmptyCacheY = 0;

	protected string mRootPath;

	protected const int cMaxSupportedVersion = 0;

	public static int TotalSpritesLoaded = 0;

	public FDynamicAtlas(string name, int index, int cacheWidth, int cacheHeight) : base(name, null, index, eUnloadStrategy.UnloadAnytime)
	{
		mManageTextureAsset = false;
		mCacheWidth = cacheWidth;
		mCacheHeight = cacheHeight;
		mCacheWidthInverse = 1.0f / cacheWidth;
		mCacheHeightInverse = 1.0f / cacheHeight;

		mTexture = new Texture2D(cacheWidth, cacheHeight, TextureFormat.ARGB32, false);
        ((Texture2D)mTexture).name = name;

		// For a name like Icons/Items the index is StreamingAssets/Icons/Items.bytes and image
		// files are looked up under StreamingAssets/Icons; a path containing :// is fetched
		// through WWW, spinning until done.
		string pathToBytes = Application.streamingAssetsPath + "/" + name + ".bytes";

		try
		{
			if (pathToBytes.Contains("://"))
			{
				WWW listLoader = new WWW(pathToBytes);
				while (!listLoader.isDone) {}
				mReader = new FBinReader(listLoader.bytes);
			}
			else
			{
				mReader = FBinReader.CreateForFile(pathToBytes);
			}
		}
		catch(Exception)
		{
			//Ignore! - No dynamic icons means we keep going to get the rest of the game to run.
			return;
		}

		mRootPath = Application.streamingAssetsPath + "/" + Path.GetDirectoryName(name);

		try
		{
			mReader.BeginChunk("DynamicAtlasHeader", true);

			int atlasVersion = mReader.ReadInt();
			if (atlasVersion > cMaxSupportedVersion)
			{
				//Ignore! No dynamic icons means we keep going to get the rest of the game to run.
				return;
			}

			long dbChunkOffset = mReader.ReadLong();

			mReader.EndChunk("DynamicAtlasHeader", true);
			mReader.Position = dbChunkOffset;

			mReader.BeginChunk("DynamicAtlasDB", true);

			mCellWidth = mReader.ReadInt();
			mCellHeight = mReader.ReadInt();
			int elementCount = mReader.ReadInt();

			float res = Futile.ResourceScaleInverse;
			for(int elementIndex = 0; elementIndex < elementCount; elementIndex++)
			{
				FDynamicAtlasEntry entry = FDynamicAtlasEntry.CreateFromReader(mReader);
				mEntries[entry.Name] = entry;

				FAtlasElement element = new FAtlasElement();
				element.Name = entry.Name;

				element.IndexInAtlas = elementIndex;
				// Sizes are in points: a 64-pixel-wide icon with ResourceScaleInverse 0.5 gets
				// SourceSize 32.
				element.SourceSize = new Vector2(entry.Width * res, entry.Height * res);
				element.SourceRect = new Rect(0, 0, entry.Width * res, entry.Height * res);
				element.BorderSize = Vector4.zero;
				element.BorderStretch = Vector4.zero;
				element.IsTrimmed = false;
				element.IsRotated = false;
				element.ShowSlicedInterior = true;

				mElements.Add(element);
                // A duplicate name only overwrites in mEntries, but Dictionary.Add throws here,
                // and the catch then ends loading with the elements read so far.
                mElementsByName.Add(element.Name, element);

				entry.AtlasElement = element;
				element.AtlasData = entry;
			}

			mReader.EndChunk("DynamicAtlasDB", true);
		}
		catch (Exception)
		{
			//Ignore! - No dynamic icons means we keep going to get the rest of the game to run.
			return;
		}

		// Integer division drops any partial cell: a 1000-pixel cache with 64-pixel cells gives 15
		// columns and leaves 40 pixels unused.
		mNumCellsX = cacheWidth / mCellWidth;
		mNumCellsY = cacheHeight / mCellHeight;
		mCellBuffer = new Color32[mCellWidth * mCellHeight];
		mCellByteBuffer = new byte[mCellWidth * mCellHeight * 4];
		mCellTexture = new Texture2D(mCellWidth, mCellHeight, TextureFormat.ARGB32, false, false);

		// mClearBuffer keeps default Color32 values (transparent black) and blanks the unused part
		// of a cell, so pixels from an evicted larger icon do not remain.
		mClearBuffer = new Color32[mCellWidth * mCellHeight];

		((Texture2D)mTexture).SetPixels32(0, 0, mCacheWidth, mCacheHeight, new Color32[mCacheWidth * mCacheHeight]);

		mReader.Dispose();
		mReader = null;
	}

	override public bool UnloadTexture()
	{
		return false;
	}

	override public void OnDestroy()
	{
		// The constructor disposes the reader on success, so it is still open here only when
		// construction returned early after opening it.
		if (mReader != null)
		{
			mReader.Dispose();
			mReader = null;
		}
	}

	protected void LoadEntryIntoCache(FDynamicAtlasEntry entry, int cacheX, int cacheY)
	{
		if (cacheX < 0 || cacheX >= mNumCellsX ||
			cacheY < 0 || cacheY >= mNumCellsY)
		{
			return;
		}

		string pathToImage = mRootPath + "/" + entry.Name;
		bool imageLoaded = true;

		try
		{
			if (pathToImage.Contains("://"))
			{
				WWW imageLoader = new WWW(pathToImage);
				while (!imageLoader.isDone) {}
				imageLoaded = ImageConversion.LoadImage(mCellTexture, imageLoader.bytes);
			}
			else
			{
				byte[] imageBytes = System.IO.File.ReadAllBytes(pathToImage);
                imageLoaded = ImageConversion.LoadImage(mCellTexture, imageBytes);
			}
		}
		catch(Exception)
		{
			imageLoaded = false;
		}

		mCellBuffer = imageLoaded ? mCellTexture.GetPixels32() : mClearBuffer;

		((Texture2D)mTexture).SetPixels32(
			cacheX * mCellWidth,
			cacheY * mCellHeight,
			entry.Width,
			entry.Height,
			mCellBuffer);
		// With 64x64 cells, a 48x40 icon leaves a 16-pixel strip on the right and a 24-pixel strip
		// below to clear.
		int emptyWidth = mCellWidth - entry.Width;
		if (emptyWidth > 0)
		{
			((Texture2D)mTexture).SetPixels32(
				cacheX * mCellWidth + entry.Width,
				cacheY * mCellHeight,
				emptyWidth,
				entry.Height,
				mClearBuffer);
		}

		int emptyHeight = mCellHeight - entry.Height;
		if (emptyHeight > 0)
		{
			((Texture2D)mTexture).SetPixels32(
				cacheX * mCellWidth,
				cacheY * mCellHeight + entry.Height,
				entry.Width,
				emptyHeight,
				mClearBuffer);
		}

		mDirty = true;

		//Optimally, the FContainer won't update our texture/vertex coords unless our scale changes.
		FAtlasElement element = entry.AtlasElement;

		// UVs are the cell's pixel origin over the cache size: cell (3,2) with 64-pixel cells in a
		// 1024 cache starts at (0.1875, 0.125), and a 48-pixel-wide icon spans 0.046875 in u.
		element.uvRect = new Rect(
			mCacheWidthInverse * cacheX * mCellWidth,
			mCacheHeightInverse * cacheY * mCellHeight,
			entry.Width * mCacheWidthInverse,
			entry.Height * mCacheHeightInverse
			);

		element.uvTopLeft.Set(element.uvRect.xMin,element.uvRect.yMax);
		element.uvTopRight.Set(element.uvRect.xMax,element.uvRect.yMax);
		element.uvBottomRight.Set(element.uvRect.xMax,element.uvRect.yMin);
		element.uvBottomLeft.Set(element.uvRect.xMin,element.uvRect.yMin);

		entry.CacheX = cacheX;
		entry.CacheY = cacheY;
		entry.mMRUNode = mCachedEntriesInMRUOrder.AddFirst(entry);
		TotalSpritesLoaded++;

		element.Age++;
	}

	override public bool Redraw(FAtlasElement element)
	{
		if (FConfigCore.DisableDynamicIcons)
		{
			return false;
		}

		FDynamicAtlasEntry entry = element.AtlasData as FDynamicAtlasEntry;
		if (entry == null)
		{
			return false;
		}

		// A resident icon is only moved to the front. Returning false means nothing was loaded,
		// while true below means new pixels and uvs were written.
		if (entry.CacheX >= 0)
		{
			//We're already in the cache.  Touch us so we stay around a while longer.

			//Remove from MRU list, stick back at the front.
			mCachedEntriesInMRUOrder.Remove(entry.mMRUNode);
			entry.mMRUNode = mCachedEntriesInMRUOrder.AddFirst(entry);
			return false;
		}

		int cacheX;
		int cacheY;
		GetLRUCacheLocation(out cacheX, out cacheY);

		LoadEntryIntoCache(entry, cacheX, cacheY);

		return true;
	}

	// Gets the coords that we should load the next entry into, kicking out an existing entry if we have to.
	protected void GetLRUCacheLocation(out int x, out int y)
	{
		//Try to fill the cache first by walking it.
		if (mNextEmptyCacheX >= 0)
		{
			// In a 2x2 grid the cells are handed out as (0,0), (1,0), (0,1), (1,1); after that the
			// -1 sentinel sends every call to the eviction branch.
			x = mNextEmptyCacheX;
			y = mNextEmptyCacheY;

			mNextEmptyCacheX++;
			if (mNextEmptyCacheX >= mNumCellsX)
			{
				mNextEmptyCacheX = 0;
				mNextEmptyCacheY++;
				if (mNextEmptyCacheY >= mNumCellsY)
				{
                    mNextEmptyCacheX = -1;
                    mNextEmptyCacheY = -1;
                }
			}
		}
		else
		{
			//Whole thing is full, so we have to kick out the LRU.
			LinkedListNode<FDynamicAtlasEntry> node = mCachedEntriesInMRUOrder.Last;
			if (node == null)
			{
				x = -1;
				y = -1;
				return;
			}
			// The list tail is the entry drawn longest ago; its cell is reused, and the entry is
			// marked non-resident so that its next Redraw loads it again.
			FDynamicAtlasEntry LRUEntry = node.Value;

			x = LRUEntry.CacheX;
			y = LRUEntry.CacheY;

			LRUEntry.CacheX = -1;
			LRUEntry.CacheY = -1;
			LRUEntry.mMRUNode = null;
			mCachedEntriesInMRUOrder.Remove(node);
		}
	}

	override public void Flush()
	{
		base.Flush();

		// If nothing changed since the last Flush, the upload is skipped; otherwise Apply(false,
		// false) uploads all staged cells at once without mipmaps and keeps the texture readable
		// for later SetPixels32 writes.
		if (!mDirty)
		{
			return;
		}

		((Texture2D)mTexture).Apply(false, false);

		mDirty = false;
	}
}
