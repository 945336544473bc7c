/*
 * Shows either a single picture or a panel of four pictures, chosen by how many special values
 * graphdatas holds, each loaded from a file under the Images folder of GPDataFolderPath.
 * RefreshGraph does nothing while the object is inactive. Otherwise it toggles image and bilan,
 * sets placeholders and starts one _LoadImageFileToImage coroutine per path. Each coroutine later
 * writes its own target Image and the shared aspect ratio fitter. _ChangeHeight fixes the ratio at
 * 1.5 now and at the next two frame ends, until a finished load replaces it with the picture's
 * proportions.
 */
namespace ChartSystem
{
    using System.Collections;
    using System.Linq;
    using System.IO;
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.Networking;
    public class StandardGraph_LOS : StandardGraph_Base
    {
        public Image image;
        public GameObject bilan;
        public Image[] bilanImages;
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
            Debug.Log("Refreshing StandardGraph_LOS");
            if (graphdatas.categories.Length > 0)
            {
                
                // Exactly one special value shows the single image; more than one shows the bilan
                // panel instead.
                image.gameObject.SetActive(graphdatas.specialValues.Length == 1);
                bilan.gameObject.SetActive(graphdatas.specialValues.Length > 1);
                if (graphdatas.specialValues.Length == 1)
                {
                    // The same path rules apply here and in the bilan branch. Names that do not
                    // already start with the Images folder, compared with slashes normalised, get
                    // that folder added in front, and empty names keep the noImage placeholder.
                    string path = graphdatas.specialValues[0];
                    image.sprite = noImage;
                    try
                    {
                        if (Directory.Exists(Interface.InterfaceManager.singleton.GPDataFolderPath + "\\Images"))
                        {
                            Debug.Log("Try to load path : " + path);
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
                } else
                {
                    try
                    {
                        if (Directory.Exists(Interface.InterfaceManager.singleton.GPDataFolderPath + "\\Images"))
                        {
                            // The bilan branch reads special values 0 to 3 into bilanImages 0 to
                            // 3. Each load runs in its own coroutine, so they finish
                            // independently.
                            for (int i = 0; i < 4; i++)
                            {
                                string path = graphdatas.specialValues[i];
                                // Each slot shows noImage until its own load assigns a sprite.
                                bilanImages[i].sprite = noImage;
                                Debug.Log("Try to load path : " + path);
                                if (path != string.Empty && !path.Replace("\\", "/").StartsWith((Interface.InterfaceManager.singleton.GPDataFolderPath + "\\Images").Replace("\\", "/")))
                                {
                                    path = Interface.InterfaceManager.singleton.GPDataFolderPath + "\\Images\\" + path;
                                }
                                if (path != string.Empty)
                                {
                                    StartCoroutine(_LoadImageFileToImage(path, bilanImages[i]));
                                }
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
            // brokenImage is the result when the file is missing or neither loader yields a
            // texture.
            Sprite sprite = brokenImage;
            if (File.Exists(filePath))
            {
               
                // Getting image data
                Texture2D texture = null;
                WWW url = new WWW(filePath);
                yield return url;
                Debug.Log("Image loaded from WWW : " + (url.error == null ? "ok" : url.error));
                // On a WWW error the file is requested again through UnityWebRequestTexture; a
                // network or HTTP error there leaves texture null.
                if (url.error != null)
                {
                    using (UnityWebRequest www = UnityWebRequestTexture.GetTexture("file://" + filePath))
                    {
                        yield return www.SendWebRequest();

                        if (!www.isNetworkError && !www.isHttpError)
                        {
                            texture = DownloadHandlerTexture.GetContent(www);
                        }
                    }
                }
                else
                {
                    texture = url.texture;
                }
                if (texture != null)
                {
                    // The sprite spans the whole texture, with a centred pivot.
                    sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));


                    Debug.Log("Sprite loaded from texture : " + ((sprite == null) ? "null" : "not null"));

                    // Every finished load writes its picture's ratio to the one shared fitter, so
                    // in the bilan panel the last load to finish decides it. Writing it again
                    // after three frame ends keeps it from being overwritten by the 1.5 that
                    // ChangeHeight writes at the first two frame ends after a refresh. A 1600 by
                    // 900 picture gives about 1.78.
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
            // The sprite goes to the Image passed in, which is either the single image or one
            // bilan slot.
            image.sprite = sprite;
        }


    }
}
