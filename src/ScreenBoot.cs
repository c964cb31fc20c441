/*
 * Runs the boot screen. It shows the version text, fades the base widget toward a target alpha,
 * and tracks downloads from the DownloadManager on the "CDN" object. The first frames wait until
 * the manager reports a non-negative pending count. That count becomes the total, and the progress
 * bar appears only when it is above zero. Later frames turn completed downloads into a percentage
 * that never goes backward, capped at 100, and drawn as 5 width units per percent. ShowBoot and
 * HideBoot only change the fade target, unless asked to apply it immediately.
 */
using UnityEngine;

public class ScreenBoot : MonoBehaviour {

	private const float _alphaSpeed = 1.0f;
	
	public UILabel oVersion;
	public UILabel oProgressText;
	public UISprite oProgressBar;
	public UISprite oProgressFrame;

	/// <summary>
	/// -1 means the download total has not been read yet.
	/// </summary>
	private int totalDownloads = -1;
	private DownloadManager manager;
	private float downloadProgress;
	private float downloadIncrements;

	private UIWidget baseWidget;
	
	private float _targetAlpha = 1.0f;

	//==========================================================================
	private void Start()
	{
		oVersion.text = ConfigParser.MasterVersion;

		// The scene must contain an object named "CDN" with a DownloadManager, or Start fails
		// here.
		GameObject cdn = GameObject.Find("CDN");
		manager = cdn.GetComponent<DownloadManager>();
		downloadProgress = -1;
		oProgressText.enabled = false;
		oProgressBar.enabled = false;
		oProgressFrame.enabled = false;

		baseWidget = GetComponent<UIWidget>();
		ShowBoot(true);
	}

	//==========================================================================
	private void Update()
	{
		// Alpha
		if(baseWidget.alpha < _targetAlpha)
		{
			// Alpha moves 1 per second, so a full fade takes about one second. The value is
			// clamped so it does not pass the target.
			float alpha = _alphaSpeed * Time.deltaTime;
			baseWidget.alpha += alpha;
			if(baseWidget.alpha > _targetAlpha)
			{
				baseWidget.alpha = _targetAlpha;
			}
		}
		if(baseWidget.alpha > _targetAlpha)
		{
			float alpha = _alphaSpeed * Time.deltaTime;
			baseWidget.alpha -= alpha;
			if(baseWidget.alpha < _targetAlpha)
			{
				baseWidget.alpha = _targetAlpha;
			}
		}
		
		// Don't update if transparent.
		if(baseWidget.alpha == 0.0f)
			return;
		
		if (totalDownloads < 0)
		{
			int pendingDownloads = manager.NumberOfPendingDownloads;
			// A negative pending count is treated as not ready, so the total is read again on the
			// next frame.
			if (pendingDownloads >= 0)
			{
				totalDownloads = pendingDownloads;
				if (pendingDownloads > 0)
				{
					downloadProgress = 0;
					// Each finished download is worth this many percent: with 4 downloads, each
					// completed one adds 25.
					downloadIncrements = 100 / (float)totalDownloads;
					oProgressText.enabled = true;
					oProgressText.text = "0%";
					oProgressBar.enabled = true;
					oProgressFrame.enabled = true;
					oProgressBar.width = 0;
				}
			}
		}
		else if(manager.NumberOfPendingDownloads >= 0 || manager.NumberOfFailedDownloads == 0)
		{
			int progress = (totalDownloads - manager.NumberOfPendingDownloads);
			// Progress only increases, so a pending count that grows again does not shrink the
			// bar.
			if (progress * downloadIncrements > downloadProgress)
			{
				downloadProgress = (progress * downloadIncrements);
			}
			if (downloadProgress > 100)
			{
				downloadProgress = 100;
			}
			// At 60 percent the bar is 300 wide, and at 100 percent it is 500.
			oProgressBar.width = (int)(5 * downloadProgress);
			oProgressText.text = Localization.Get("STR_DOWNLOAD") + " " + Utils.FormatPercentage(downloadProgress, 0);
		}
	}
	
	//==========================================================================
	public void ShowBoot(bool immediate)
	{
		// Set the target.
		_targetAlpha = 1.0f;
		
		// Set it straight away.
		if(immediate)
			baseWidget.alpha = _targetAlpha;
	}
	
	//==========================================================================
	public void HideBoot(bool immediate)
	{
		// Set the target.
		_targetAlpha = 0.0f;
		
		// Set it straight away.
		if(immediate)
			baseWidget.alpha = _targetAlpha;
	}
}
