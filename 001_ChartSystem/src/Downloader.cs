/*
 * Abstract base for download components. On Start it hands its URL, prefix and itself to the
 * required DownloadManager and creates the temporary and destination folders. StartDownload passes
 * the same settings again before starting, so changes to URL or prefixe made after Start still
 * take effect. Action and ChangeReceivedInformations are virtual hooks that subclasses can
 * override; the progress hook stores the latest byte counts in currentSize and totalSize.
 */
using BitMini.CrossPlatform;
using System;
using System.Diagnostics;
using System.IO.Compression;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

[RequireComponent(typeof(DownloadManager))]
public abstract class Downloader : MonoBehaviour
{
    protected DownloadManager _downloadManager;

    //Optional
    public string URL = String.Empty;
    public string prefixe = String.Empty;
    public string tmpLocation = String.Empty;
    public string destiationPath = String.Empty;
    public bool copyTmpToDestination;
    public bool openDownloadedFile;
    protected long currentSize;
    protected long totalSize;


    protected void Start()
    {
        _downloadManager = GetComponent<DownloadManager>();
        _downloadManager.SetURL(URL);
        _downloadManager.SetPrefixe(prefixe);
        _downloadManager.SetDownloader(this);
        if (!System.IO.Directory.Exists(tmpLocation))
        {
            System.IO.Directory.CreateDirectory(tmpLocation);
        }
        // The destination folder is created only when it differs from tmpLocation, which the
        // previous check already created.
        if (tmpLocation != destiationPath && !System.IO.Directory.Exists(destiationPath))
        {
            System.IO.Directory.CreateDirectory(destiationPath);
        }
    }

    public virtual void StartDownload()
    {
        _downloadManager.SetURL(URL);
        _downloadManager.SetPrefixe(prefixe);
        _downloadManager.SetDownloader(this);
        _downloadManager.StartDownload();
    }

    public virtual void Action()
    {
        UnityEngine.Debug.Log("Action : " + _downloadManager.GetLocalFilePath());
    }

    public virtual void ChangeReceivedInformations(long current, long total)
    {
        currentSize = current;
        totalSize = total;
        // A total of zero logs 0% instead of dividing by zero; for example, 512 of 2048 logs 25%.
        UnityEngine.Debug.Log("Download in progress: " + current + " / " + total + " (" + Mathf.RoundToInt(total == 0 ? 0f : 100f * current / total) + "%)");
    }
}
