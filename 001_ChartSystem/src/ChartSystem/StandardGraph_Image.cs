/*
 * Shows one picture file, named by the first special value, in a UI Image scaled to the picture's
 * proportions. RefreshGraph does nothing while the object is inactive. Otherwise it clears the
 * sprite, shows the noImage placeholder, resolves the name against the Images folder under
 * GPDataFolderPath and starts _LoadImageFileToImage, which puts in the loaded sprite or
 * brokenImage when it finishes. _ChangeHeight first fixes the aspect ratio at 1.5, at once and at
 * the next two frame ends, and a successful load then replaces it with the picture's own ratio.
 */
namespace ChartSystem
{
    using System.Collections;
    using System.Linq;
    using System.IO;
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.Networking;

    public class StandardGraph_Image : StandardGraph_Base
    {
        public Image image;
        public Sprite noImage;
        public Sprite brokenImage;

        public override void ClearGraph()
        {
            image.sprite = null;
        }

        public override void RefreshGraph()
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            ClearGraph();
            Debug.Log("Refreshing StandardGraph_Image");
            if (graphdatas.categories.Length > 0)
            {
                // Only the first special value is read; the categories only decide whether
                // anything is loaded.
                string path = graphdatas.specialValues[0];
                // The placeholder stays visible until the load coroutine assigns its result.
                image.sprite = noImage;
                Debug.Log("Get path : " + path);
                try
                {
                    if (Directory.Exists(Interface.InterfaceManager.singleton.GPDataFolderPath + "\\Images"))
                    {
                        Debug.Log("Try to load path : " + path);
                        // Relative paths are prefixed with the Images folder; separators are
                        // normalised first so absolute paths written with either slash are kept as
                        // given. An empty name stays empty and keeps the noImage placeholder.
                        if (path != string.Empty && !path.Replace("\\", "/").StartsWith((Interface.InterfaceManager.singleton.GPDataFolderPath + "\\Images").Replace("\\", "/")))
                        {
                            path = Interface.InterfaceManager.singleton.GPDataFolderPath + "\\Images\\" + path;
                        }
                        if (path != string.Empty)
                        {
                            StartCoroutine(_LoadImageFileToImage(path, image));
                        }
                    }
                    else
                    {
                        Debug.LogError("Can't find folder : " + Interface.InterfaceManager.singleton.GPDataFolderPath + "\\Images");
                    }
                }
                catch (System.Exception exc)
                {
                    Debug.LogException(exc);
                }
            }
            _ChangeHeight();
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(ChangeHeight());
            }
        }

        private float GetParameter(Session session, string name, Vector2 size)
        {

            try
            {
                foreach (var x in session.OutputValues.SessionParametersManager.ParameterManager.Parameters.Values)
                {
                    if (x.Name["French"] == name)
                    {
                        return float.Parse(x.Content.ToString());
                    }
                }
                foreach (var x in session.InputValues.SessionParametersManager.ParameterManager.Parameters.Values)
                {
                    if (x.Name["French"] == name)
                    {
                        return float.Parse(x.Content.ToString());
                    }
                }
            }
            catch (System.Exception)
            {
            }
            return 0f;
        }

        IEnumerator ChangeHeight()
        {
            yield return new WaitForEndOfFrame();
            _ChangeHeight();
            yield return new WaitForEndOfFrame();
            _ChangeHeight();
        }

        private void _ChangeHeight()
        {
            aspectRatioFitter.aspectRatio = 1.5f;
        }

        private IEnumerator _LoadImageFileToImage(string filePath, Image image)
        { 
            filePath = filePath.Replace("\\", "/");
            Debug.Log("Start loading from file : " + filePath);
            // A missing file or a failed load leaves brokenImage as the result.
            Sprite sprite = brokenImage;
            if (File.Exists(filePath))
            {
                // Getting image data
                Texture2D texture = null;
                WWW url = new WWW(filePath);
                yield return url;
                Debug.Log("Image loaded from WWW : " + (url.error == null ? "ok" : url.error));
                // The WWW request is tried first. On an error the file is fetched again through
                // UnityWebRequestTexture, and a network or HTTP error there leaves texture null.
                if (url.error != null) {
                    using (UnityWebRequest www = UnityWebRequestTexture.GetTexture("file://" + filePath))
                    {
                        yield return www.SendWebRequest();

                        if (!www.isNetworkError && !www.isHttpError)
                        {
                            texture = DownloadHandlerTexture.GetContent(www);
                        }
                    }
                } else
                {
                    texture = url.texture;
                }
                if (texture != null)
                {
                    // The sprite covers the whole texture, with its pivot at the centre.
                    sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));


                    Debug.Log("Sprite loaded from texture : " + ((sprite == null) ? "null" : "not null"));

                    // ChangeHeight writes a fixed 1.5 at the end of the first two frames after a
                    // refresh. Writing the picture's ratio again after three more frame ends keeps
                    // it from being overwritten. A 1600 by 900 picture gives about 1.78.
                    aspectRatioFitter.aspectRatio = (float)texture.width / (float)texture.height;
                    yield return new WaitForEndOfFrame();
                    yield return new WaitForEndOfFrame();
                    yield return new WaitForEndOfFrame();
                    aspectRatioFitter.aspectRatio = (float)texture.width / (float)texture.height;
                }
            }
            else
            {
                Debug.LogError("Can't find image : " + filePath);
            }
            // The sprite is assigned only here, at the end, to whichever Image was passed in.
            image.sprite = sprite;
        }


    }
}
