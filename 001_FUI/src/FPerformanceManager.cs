using System.Collections.Generic;
using UnityEngine;

public class FPerformanceManager
{
	public enum eMemoryPerformanceLevel { NA, OK, BelowHardLimit, BelowSoftLimit}
	
	public const int MinumumQualityLevel = 0; // 0 is the lowest but the highest quality setting in unity3d's options
	public const int MaximumQualityLevel = 4; // 5 is the highest but the lowest quality setting in unity3d's options
	
	public const int MipLimit = 1;
	
	public static int InitialResolutionWidth = -1;
	public static int InitialResolutionHeight = -1;

	// must correspond to the same quality level inside unity's ordering.
	const int QL_Lowest    = 0;	//no shadows and no blob shadows, no smoke trails
	const int QL_ShadowsOff	= 1;   //no shadows/no blob shadows
	const int QL_ShadowsLow	= 2; //shadows_two /no blob shadows
	const int QL_ShadowsMed	= 3; //shadows_two / blob shadows
	const int QL_ShadowsHigh	= 4; //shadows always on /blob shadows / highres objects on mobile too

	static Dictionary<string, int> DefaultQualityLevelByDevice;

	static bool mLowMemModeInit = false;
	static bool mLowMemoryMode = false; //initing due to reloading not working to clear this every scene load
	static eMemoryPerformanceLevel mMemoryPerformanceLevel = eMemoryPerformanceLevel.OK;
	public static bool LowMemoryMode { 
		get {
			DetectMemorySituation ();
			return mLowMemoryMode; 
		}
	}

	public static eMemoryPerformanceLevel MemoryPerformanceLevel {
		get {
			DetectMemorySituation ();
			return mMemoryPerformanceLevel; 
		}
	}

	public static int GetUnityRawQualityLevel (int qualityLevel, int maxMipSetting) {
		int clampedMipLimit = Mathf.Min (MipLimit, maxMipSetting);
		int val = qualityLevel + (clampedMipLimit * 5);
		return val;
	}
	
	public static void SafetyUpadeMipLevel() {
		int mipOverride = GetMaxMipQuality();
		if (QualitySettings.masterTextureLimit < mipOverride) {
			QualitySettings.masterTextureLimit = mipOverride;
		}
	}

	static void InitQLDefaults () {
		if(DefaultQualityLevelByDevice != null) return;
		DefaultQualityLevelByDevice = new Dictionary<string, int>();

		DefaultQualityLevelByDevice["Huawei Nexus 6P"] = QL_Lowest; // Adreno (TM) 430 - FPS spikes <= 1024MB devices
		DefaultQualityLevelByDevice["SGH-M919"] = QL_Lowest; // Mali-T624 - up to 1024MB devices
		DefaultQualityLevelByDevice["samsung SAMSUNG-SGH-I337"] = QL_Lowest; // Adreno (TM) 330 - up to 1024MB devices
		DefaultQualityLevelByDevice["LGE Nexus 5X"] = QL_Lowest; // Adreno (TM) 430 - FPS spikes <= 1024MB devices
		DefaultQualityLevelByDevice["TCL ALCATEL ONETOUCH 6045I"] = QL_Lowest; // Adreno (TM) 306 - up to 1024MB devices
		DefaultQualityLevelByDevice["HTC HTC_M8x"] = QL_Lowest; // Adreno (TM) 330 - up to 1024MB devices
		DefaultQualityLevelByDevice["google Pixel C"] = QL_Lowest; // NVIDIA Tegra - up to 1024MB devices
		DefaultQualityLevelByDevice["samsung SM-T210R"] = QL_Lowest; // Broadcom VideoCore IV - up to 1024MB devices
		DefaultQualityLevelByDevice["asus P023"] = QL_Lowest; // GC7000-MP - up to 1024MB devices
		DefaultQualityLevelByDevice["samsung SM-T560NU"] = QL_Lowest; // Mali-T720 - up to 1024MB devices
		DefaultQualityLevelByDevice["samsung SM-N910W8"] = QL_Lowest; // Adreno (TM) 430 - up to 1024MB devices
		DefaultQualityLevelByDevice["HUAWEI HUAWEI ALE-L04"] = QL_Lowest; // 	Mali-T628 - up to 1024MB devices
		DefaultQualityLevelByDevice["samsung SM-G7102"] = QL_Lowest; // Mali-400 - up to 1024MB devices
	}

	static bool TryGetQLByGPUAndScreenSize (string gpuName, int screenWidth, int screenHeight, out int qualityLevel) {
		InitQLDefaults ();
		qualityLevel = QL_Lowest;

		return false;
	}

	static bool TryGetQLByDeviceName (string deviceName, out int qualityLevel) {
		InitQLDefaults ();
		qualityLevel = QL_Lowest;
		if(DefaultQualityLevelByDevice == null) {
			return false;
		}
		if(DefaultQualityLevelByDevice.TryGetValue (deviceName, out qualityLevel)) {
			return true;
		}
		return false;
	}

	public static void GetDefaultQualityLevels (out int qualityLevel, out bool enableAA, out bool enableHDTex)
	{
		/// this is all used for lower fidelity screen i.e. mobile settings
		qualityLevel = QL_ShadowsHigh;
		enableAA = true;
		enableHDTex = true;
		
		const int requiredMem = 1550; //half of 3050 probably
		int reportedMemory = SystemInfo.systemMemorySize;
		
		const int maxReportedResolutionWidth = 1900; // 1920 due to screen insets typically reporting just under
		const int maxReportedResolutionHeight = 1900; // 1920 due to screen insets typically reporting just under
		
		int reportedScreenWidth = Screen.currentResolution.width;
		int reportedScreenHeight = Screen.currentResolution.height;
		
		string reportedModel = SystemInfo.deviceModel;
		string reportedGPU = SystemInfo.graphicsDeviceName;
		
		// check if mem limit too low to allow good setting
		if(reportedMemory <= requiredMem) {
			qualityLevel = QL_Lowest; //total global override if mem is low
			enableAA = false;
		}
		else {
			const int optionalMemTop = 2048; //roughly half of 4096
			if(reportedMemory <= optionalMemTop) {
				// check if resolution limit too high for hi setting
				if(reportedScreenWidth > maxReportedResolutionWidth || reportedScreenHeight > maxReportedResolutionHeight) {
					qualityLevel = QL_Lowest;
					enableAA = false;
				}
				else { //has resolution and only somewhat limited ram: sacrifice extra shadow
					qualityLevel = QL_ShadowsLow;
					enableAA = false;
				}
			}
		}
		
		int maxMipLevel = GetMaxMipQuality();
		if(maxMipLevel > 0) {
			enableHDTex = false;
		}
		
		//------after all that, see if device is wanting a lower final quality
		
		int overrideQustomQualityLevel = 0;
		
		if(TryGetQLByDeviceName (reportedModel, out overrideQustomQualityLevel)) {
			qualityLevel = overrideQustomQualityLevel;
		}
		
		if(TryGetQLByGPUAndScreenSize (reportedGPU, Screen.width, Screen.height, out overrideQustomQualityLevel)) {
			qualityLevel = overrideQustomQualityLevel;
		}
		
		reportedScreenWidth.ToString(); //can't remove this
		reportedScreenHeight.ToString(); //can't remove this
		reportedModel.ToString();
		reportedGPU.ToString();
	}

	public static void DetectMemorySituation () {
		if(mLowMemModeInit) {
			return;
		}
		mLowMemModeInit = true;
		eMemoryPerformanceLevel localECL;
		mLowMemoryMode = MemoryIsAProblem (out localECL) ;
		mMemoryPerformanceLevel = localECL;
	}
	
	public static bool MemoryIsAProblem (out eMemoryPerformanceLevel perfQuality) {
		// do not test this with editor and device struggles pls!
		int reportedMemory = SystemInfo.systemMemorySize;

		int SoftMemoryTrigger = 900;
		int HardMemoryTrigger = 900;
		SoftMemoryTrigger = 1024;
		HardMemoryTrigger = 900;

		if(FConfigCore.LowMemTest){
			perfQuality = eMemoryPerformanceLevel.BelowSoftLimit;
			return true;
		}
		if (reportedMemory > 0 && reportedMemory < SoftMemoryTrigger) {
			perfQuality = eMemoryPerformanceLevel.BelowSoftLimit;
			if(reportedMemory < HardMemoryTrigger){
				perfQuality = eMemoryPerformanceLevel.BelowHardLimit;
			}
			return true;
		} else {
			perfQuality = eMemoryPerformanceLevel.OK;
			return false;
		}
	}
	
	public static void UpdateTextureQualityFromAvailMem () {
		if(LowMemoryMode) {
			if(!FApp.InitComplete || 
				MemoryPerformanceLevel == eMemoryPerformanceLevel.BelowHardLimit) {
				// 1 or 2 are best for outdoor levels, but not most levels
				QualitySettings.masterTextureLimit = MipLimit;
			}
		}
	}
	
	public static int GetMaxMipQuality() {
		return 0;
	}

	// this is mainly useful for pc type games to lower the resolution of gpu limited backbuffer pixel shaders, e.g. uber-postprocessing, ssao
	public static void TryReduceResolutionForPerformance () {
		if(InitialResolutionWidth == -1) {
			return;
		}

		if(InitialResolutionWidth != Screen.width) {
			return;
		}
		
		float maxRes = Mathf.Max (Screen.width, Screen.height);
		if(maxRes >= 1200.0f) { // iPhone6 == 1334
			int width = (int)(InitialResolutionWidth * 0.5f);
			int height = (int)(InitialResolutionHeight * 0.5f);
			Screen.SetResolution (width, height, Screen.fullScreen);
		}
	}

	public static void RestoreResolution () {
		if(InitialResolutionWidth == Screen.width) {
			return;
		}
		
		Screen.SetResolution (InitialResolutionWidth, InitialResolutionHeight, Screen.fullScreen);
	}

}
