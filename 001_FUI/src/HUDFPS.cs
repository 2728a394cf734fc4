/*
 * On-screen frame-rate readout for a Unity Text component on the same object. Each frame's rate is
 * summed and averaged every updateInterval seconds of unscaled time. The average is shown with
 * memory in MB when available, colored by threshold.
 */
using UnityEngine;
using UnityEngine.UI;

public class HUDFPS : MonoBehaviour
{
	public float updateInterval = 0.5f;
	private float accum = 0f;
	private int frames = 0;
	private float timeleft;
	private Text mText;

	private float accum2 = 0f;
	private int frames2 = 0;

	void Start()
	{
		mText = GetComponent<Text>();

		if (mText == null)
		{
			Debug.Log("UtilityFramesPerSecond needs a Text component!");
			// Without a Text component the behaviour turns itself off, so Update never runs
			// against a null text.
			enabled = false;
			return;
		}

		timeleft = updateInterval;
	}

	public void ResetTotal()
	{
		accum2 = 0f;
		frames2 = 0;
	}

	public void DebugLog()
	{
	}

	void OnEnable()
	{
		ResetTotal();
	}

	void OnDisable()
	{
		if(mText != null) {
			mText.text = string.Empty;
		}
	}

	void Update()
	{
		timeleft -= Time.unscaledDeltaTime;
		// Time scale divided by real frame time; at timeScale 1 and 0.02 s, this gives 50.
		float fps = Time.timeScale / Time.unscaledDeltaTime;

		accum += fps;
		accum2 += fps;
		++frames;
		++frames2;

		if (timeleft <= 0.0)
		{
			float fpsAvg = accum / frames;
            // Bytes converted to megabytes; memory is left out of the text when the reading is not
            // positive.
            float memAvg = (float)FMemDebug.GetMemUsage()/(1024f*1024f);

            string memText = memAvg > 0 ? string.Format("{0:F2} ({1:F1}MB)", fpsAvg, memAvg) : string.Format("{0:F2}", fpsAvg);
		
			mText.text = memText;
			// Averages below 10 show red, from 10 up to 30 yellow, and from 30 up green.
			if (fpsAvg < 10)
			{
				mText.color = Color.red;
			}
			else if (fpsAvg < 30)
			{
				mText.color = Color.yellow;
			}
			else
			{
				mText.color = Color.green;
			}

			timeleft = updateInterval;
			accum = 0f;
			frames = 0;
		}
	}
}
