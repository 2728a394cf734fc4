using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class FAssetBundleEntry
{
	public string Name;
	public string Url;
	public string LocalFilename;
	public byte[] Sha1;  //Expected hash from server
	public byte[] ExistingFileSha1; //Hash of on-disk file
	public long FileSize;
	public bool AlwaysStream;
	public AssetBundle Bundle;
	public bool DontPreload;
	
	//If set to true, this file existed before we ever had a bundle on disk. We should download it quick. There
	//are still failure cases for this but might as well trust it.
	public bool FileDownloaded = false;

	//Well knows bundles include ones that come with the player and pass all validation.
	public bool BundleKnownGood = false; 
	
	//We're not allowed to download this guy, so used when offline
	public bool DelayLoading; 
	
	public int Phase = -1;
	public bool Unloaded = true;

	//Does it appear we found the existing hash this session or is this an old hash lying around?
	public bool ExistingHashFoundThisSession = false;

	public AssetBundleCreateRequest mBundleRequest;

	//Used in the asset to bundle loading.
	public List<string> mStrippedNames = new List<string>(); 

	public string HashFilename { get { return LocalFilename + ".hash"; } }
	public string Sha1String { get { return FCoreUtil.HexString(Sha1, -1, -1); }}

	public AssetBundleCreateRequest PreLoadBundleFromLocalFileAsync()
	{
		if (mBundleRequest != null)
		{
			return mBundleRequest;
		}
		mBundleRequest = AssetBundle.LoadFromFileAsync(LocalFilename);
		
		return mBundleRequest;
	}
		
	//Returns false if the bundle is not loaded by the time this call returns.  This will occur if we could not load the 
	//bundle (not there, or hash mismatch on dev panel) OR because it's in progress.
	public bool LoadBundleFromLocalFile(Dictionary<string,AssetBundle> assetPathToBundleMap, Dictionary<string,string> sceneNameMap, bool quiet, bool forceLoad=false, string otherPath="")
	{		
		//Don't load this guy if we've been explicitly told not to.
		
		if (DontPreload && !forceLoad)
		{
			if (otherPath != string.Empty)
			{
				if(File.Exists(otherPath))
				{
					FileDownloaded = true;
				}
				else
				{
					FileDownloaded = true;
				}
			}
			else if(File.Exists(LocalFilename))
			{
				FileDownloaded = true;
			}
			Bundle = null;
			return true;
		}

		if (mBundleRequest != null)
		{
			//The async request is completed, so lets steal the bundle from it.
			if (mBundleRequest.isDone)
			{
				Bundle = mBundleRequest.assetBundle;
				mBundleRequest = null;
			}
			else
			{
				return false;
			}
		}
		
		
		//Load bundle if we haven't yet.
		if (Bundle == null)
		{			
				Bundle = AssetBundle.LoadFromFile(LocalFilename);
		}
		
		if (Bundle == null)
		{
			return false;
		}
		
		//It's known good if we just loaded it since it was valid.
		BundleKnownGood = true;
		
		//We downloaded it either because we just downloaded it, OR it's a known good bundle (part of build, or DLC).
		FileDownloaded = true;
		
		mStrippedNames.Clear();
		//Load up all the internal asset names, so the asset bundle manager can figure out does what.
		string[] names = Bundle.GetAllAssetNames();
		foreach (string path in names)
		{				
			//Strip off the top level assets folder
			string name = FCoreUtil.RemovePrefix(path,"assets/");

			//Remove the extension
			name = Path.ChangeExtension(name,null);
			
			assetPathToBundleMap[name] = Bundle;
			
			if (FConfigCore.AssetBundleUnloading)
			{
				mStrippedNames.Add(name);
			}
		}
		
		Unloaded = false;

		return true;
	}
	
	
	//Loads the hash of the file as we computed or if could not load hash (might not exist) then compute the hash.
	//We expect validation to happen after this function has been called.
	public void LoadExistingHashIfPossible()
	{
		ExistingFileSha1 = null;
		if (File.Exists(LocalFilename) && File.Exists(HashFilename))
		{
			try
			{
				ExistingFileSha1 = File.ReadAllBytes(HashFilename);
			}
			catch (Exception)
			{
				ExistingFileSha1 = null;
			}
		}
		
		//Could not load the hash from disk, so compute it.  This will take a while.
		if (ExistingFileSha1 != null)
		{
			ExistingHashFoundThisSession = true;
		}
		else
		{
			try
			{
				ExistingFileSha1 = FCoreUtil.SHA1HashFile(LocalFilename);
			}
			catch (Exception)
			{
				ExistingFileSha1 = null;
			}
			
			//Save the hash for later.
			if (ExistingFileSha1 != null)
			{
				try
				{
					File.WriteAllBytes(HashFilename, ExistingFileSha1);
				}
				catch (Exception)
				{
				}
			}
		}
	}	

    
}
