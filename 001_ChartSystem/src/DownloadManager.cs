using System;
using System.Collections;
using System.IO;
using System.Net;
using UnityEngine;

/// <summary>
/// Downloads one file for the Downloader on the same object: URL into
/// &lt;tmpLocation&gt;/&lt;prefixe&gt;&lt;file name of the URL&gt;, reporting progress to the downloader
/// each frame and calling its Action once the file is complete.
/// </summary>
public class DownloadManager : MonoBehaviour
{
    private string _url = string.Empty;
    private string _prefixe = string.Empty;
    private Downloader _downloader;

    private long _current;
    private long _total;
    private bool _done;
    private Exception _error;

    public void SetURL(string url)
    {
        _url = url;
    }

    public void SetPrefixe(string prefixe)
    {
        _prefixe = prefixe;
    }

    public void SetDownloader(Downloader downloader)
    {
        _downloader = downloader;
    }

    public string GetLocalFilePath()
    {
        return Path.Combine(_downloader.tmpLocation, _prefixe + Path.GetFileName(new Uri(_url).LocalPath));
    }

    public void StartDownload()
    {
        _current = 0;
        _total = 0;
        _done = false;
        _error = null;

        WebClient client = new WebClient();
        client.DownloadProgressChanged += (sender, e) => { _current = e.BytesReceived; _total = e.TotalBytesToReceive; };
        client.DownloadFileCompleted += (sender, e) => { _error = e.Error; _done = true; client.Dispose(); };
        client.DownloadFileAsync(new Uri(_url), GetLocalFilePath());
        StartCoroutine(FollowDownload());
    }

    /// <summary>
    /// The WebClient events come on other threads; the downloader is only called from here, on the
    /// main thread.
    /// </summary>
    private IEnumerator FollowDownload()
    {
        while (!_done)
        {
            _downloader.ChangeReceivedInformations(_current, _total);
            yield return null;
        }

        if (_error != null)
        {
            Debug.LogException(_error);
            yield break;
        }

        _downloader.ChangeReceivedInformations(_current, _total);
        _downloader.Action();
    }
}
