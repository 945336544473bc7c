using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace ChartSystem
{
  public class StandardGraph_SOT : StandardGraph_Base
  {
	/// <summary>
	/// Only the sprites in the images array are cleared; imageSingle and the children of
	/// imageContainerDouble keep whatever they showed last until a later load replaces them.
	/// </summary>
	public override void ClearGraph()
    {
      for (int i = 0; i < images.Length; i++)
      {
		  images[i].sprite = null;
      }
    }

	/// <summary>
	/// Slots for the multi-group layout, filled by index so images[i] shows the file named in
	/// specialValues[i]; it must hold at least as many entries as there are groups.
	/// </summary>
	public Image[] images;
	public GameObject[] OndelScales;
	public GraphTimeScale[] TimeScales;
	public GameObject[] PolarBackground;
	public GameObject[] PolarLegend;
	/// <summary>
	/// noImage is shown when a group's file name is empty, while brokenImage is what the loader
	/// assigns when the named file does not exist on disk.
	/// </summary>
	public Sprite noImage;
	public Sprite brokenImage;
	public GameObject imageContainer123;
	public GameObject imageContainer456;
	public GameObject imageContainerSingle;
	public GameObject imageContainerDouble;
	public Image imageSingle;

	public override void RefreshGraph()
	{
		if (!gameObject.activeInHierarchy)
			return;

		ClearGraph();

		Debug.Log("Refreshing StandardGraph_SOT");
		Debug.Log("SOT Categories : " + string.Join(",", graphdatas.categories));

		// A single category named "Result" or "Bilan" combined with this specific module ID of the
		// first session selects the two-image layout; any other non-empty category list falls
		// through to the single or multi-group layouts below.
		if (graphdatas.categories.Length == 1 && (graphdatas.categories[0] == "Result" || graphdatas.categories[0] == "Bilan") && graphdatas.sessions[0].SelectedModuleID == "ab845b414eac48ffad340b1b1b7abf20")
		{
			Debug.Log("StandardGraph_SOT --> " + graphdatas.groups.Length + " Images");
			int i = 0;
			// Children of imageContainerDouble are matched to specialValues in child order, so the
			// first child gets specialValues[0], the second specialValues[1], and so on.
			foreach(Transform t in imageContainerDouble.transform)
			{
				Image im = t.GetComponent<Image>();
				string image = graphdatas.specialValues[i];
				i += 1;
				try
				{
					// When the Images folder is missing, nothing is assigned, so the image keeps
					// the null sprite left by ClearGraph or its previous sprite.
					if (Directory.Exists(Interface.InterfaceManager.singleton.GPDataFolderPath + "\\Images"))
					{
						Debug.Log("Load image : " + image);
						if (image != string.Empty)
						{
							// The load is asynchronous; the sprite appears only once the coroutine
							// finishes, after this method has already returned.
							StartCoroutine(_LoadImageFileToImage(Interface.InterfaceManager.singleton.GPDataFolderPath + "\\Images\\" + image, im));
						}
						else
						{
							im.sprite = noImage;
						}
					}
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					im.sprite = null;
				}
			}

			imageContainer123.SetActive(false);
			imageContainer456.SetActive(false);
			imageContainerSingle.SetActive(false);
			imageContainerDouble.SetActive(true);
		}
		else if (graphdatas.categories.Length > 0)
		{
			Debug.Log("StandardGraph_SOT --> " + graphdatas.groups.Length + " Images");

			if (graphdatas.groups.Length == 1)
			{
				string image = graphdatas.specialValues[0];
				try
				{
					if (Directory.Exists(Interface.InterfaceManager.singleton.GPDataFolderPath + "\\Images"))
					{
						if (image != string.Empty)
						{
							StartCoroutine(_LoadImageFileToImage(Interface.InterfaceManager.singleton.GPDataFolderPath + "\\Images\\" + image, imageSingle));
						}
						else
						{
							imageSingle.sprite = noImage;
						}
					}
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					imageSingle.sprite = null;
				}

				imageContainer123.SetActive(false);
				imageContainer456.SetActive(false);
				imageContainerSingle.SetActive(true);
				imageContainerDouble.SetActive(false);
			}
			else
			{
				// The group index doubles as the index into specialValues and images, so both
				// arrays must be at least as long as groups.
				for (int i = 0; i < graphdatas.groups.Length; i++)
				{
					string image = graphdatas.specialValues[i];
					try
					{
						if (Directory.Exists(Interface.InterfaceManager.singleton.GPDataFolderPath + "\\Images"))
						{
							if (image != string.Empty)
							{
								StartCoroutine(_LoadImageFileToImage(Interface.InterfaceManager.singleton.GPDataFolderPath + "\\Images\\" + image, images[i]));
							}
							else
							{
								images[i].sprite = noImage;
							}
						}
					}
					catch (Exception e)
					{
						Debug.LogException(e);
						images[i].sprite = null;
					}
				}

				imageContainer123.SetActive(true);
				imageContainer456.SetActive(true);
				imageContainerSingle.SetActive(false);
				imageContainerDouble.SetActive(false);
			}
		}

		// The first special value acts as a keyword selector for overlays: "Ondel" or "Wave" turns
		// on the wave scales and the polar background, and "Polar" turns on the polar background
		// and the first polar legend.
		if (graphdatas.specialValues != null && graphdatas.specialValues.Length > 0 && graphdatas.specialValues[0] != null)
		{
			foreach (GameObject go in OndelScales)
			{
				if (go)
				{
					go.SetActive(graphdatas.specialValues[0].Contains("Ondel") || graphdatas.specialValues[0].Contains("Wave"));
				}
			}
			foreach (GameObject go in PolarBackground)
			{
				if (go)
				{
					go.SetActive(graphdatas.specialValues[0].Contains("Polar") || graphdatas.specialValues[0].Contains("Ondel") || graphdatas.specialValues[0].Contains("Wave"));
				}
			}
			// Every legend is switched off first so that only PolarLegend[0] can remain visible,
			// and only when the keyword is "Polar".
			foreach (GameObject go in PolarLegend)
			{
				if (go)
				{
					go.SetActive(false);
				}
			}
			if (graphdatas.specialValues[0].Contains("Polar"))
			{
				PolarLegend[0].SetActive(true);
			}
		}
		else
		{
			foreach (GameObject go in OndelScales)
			{
				if (go)
				{
					go.SetActive(false);
				}
			}
			foreach (GameObject go in PolarBackground)
			{
				if (go)
				{
					go.SetActive(false);
				}
			}
			foreach (GameObject go in PolarLegend)
			{
				if (go)
				{
					go.SetActive(false);
				}
			}
		}

		// The trial duration is looked up by its French parameter name; if it is missing or does
		// not parse, GetParameter returns 0 and the scales receive a time of 0.
		float time = GetParameter(graphdatas.sessions[0], "Durée des essais");
		Debug.Log("Time parsed : " + time);
		foreach(GraphTimeScale scale in TimeScales)
		{
			scale.time = time;
			try
			{
				// If specialValues is null or empty, the indexing throws and the catch below hides
				// the scale instead.
				scale.gameObject.SetActive(graphdatas.specialValues[0].Contains("Ondel") || graphdatas.specialValues[0].Contains("Wave") || graphdatas.specialValues[0].Contains("Polar"));
			}
			catch (Exception)
			{
				scale.gameObject.SetActive(false);
			}
			// OnEnabled runs for every scale whether it was activated or hidden, so the new time
			// is always pushed to it.
			scale.OnEnabled();
		}
		
		_ChangeHeight();
		// The ratio is applied at once and then re-applied at the end of the next two frames by
		// the ChangeHeight coroutine.
		if (gameObject.activeInHierarchy)
			StartCoroutine(ChangeHeight());
	}

	/// <summary>
	/// Output parameters are searched before input parameters, so a name present in both returns
	/// the output value; the first matching French name in each collection wins.
	/// </summary>
	private float GetParameter(Session session, string name)
	{
		try
		{
			foreach (AParameter param in session.OutputValues.SessionParametersManager.ParameterManager.Parameters.Values)
			{
				if (param.Name["French"] == name)
				{
					// float.Parse uses the current culture, and a parse failure lands in the
					// catch, so the method logs the warning and returns 0.
					return float.Parse(param.Content.ToString());
				}
			}
			foreach (AParameter param in session.InputValues.SessionParametersManager.ParameterManager.Parameters.Values)
			{
				if (param.Name["French"] == name)
				{
					return float.Parse(param.Content.ToString());
				}
			}
		}
		catch(Exception ex)
		{
			Debug.LogException(ex);
		}

		Debug.LogWarning("Can't find parameter : " + name);
		return 0;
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

	IEnumerator _LoadImageFileToImage(string filePath, UnityEngine.UI.Image image)
	{
		Debug.Log("Start loading from file : " + filePath);
		// brokenImage is the default, so a path that does not exist still replaces the previous
		// sprite with the broken marker.
		Sprite sprite = brokenImage;
		if (File.Exists(filePath))
		{
			using (UnityWebRequest www = UnityWebRequestTexture.GetTexture("file://" + filePath))
			{
				yield return www.SendWebRequest();

				Texture2D texture = DownloadHandlerTexture.GetContent(www);
				// The sprite rectangle starts at the texture's bottom-left and drops 8 pixels of
				// width and height, so a 256x256 texture yields a 248x248 sprite without its right
				// and top edges.
				sprite = Sprite.Create(texture, new Rect(0,0,texture.width-8, texture.height-8), new Vector2(0.5f, 0.5f));
				www.Dispose();
			}
		}
		image.sprite = sprite;
	}
  }

  public class StandardGraph_VVS : StandardGraph_Base
  {
    public GameObject template_line;
    public Transform content;
    /// <summary>
    /// Holds every line instantiated by the last refresh so the next refresh can destroy them
    /// before building new ones.
    /// </summary>
    private List<GameObject> _objects = new List<GameObject>();

    public override void RefreshGraph()
    {
      //  Clear
      foreach (GameObject obj in _objects)
      {
        UnityEngine.Object.Destroy(obj);
      }
      _objects.Clear();

      //  Refresh
      for (int z = 0; z < graphdatas.categories.Length; z++)
      {
        for (int x = 0; x < graphdatas.groups.Length; x++)
        {
          double val = graphdatas.values[GetIndexFrom2D(z, x, graphdatas.categories.Length)];

          GameObject obj = UnityEngine.Object.Instantiate(template_line, content);
          _objects.Add(obj);
          // The colour index z + x * categories.Length runs categories fastest, matching the order
          // GetLegendElements produces; with 3 categories, group 1 and category 2 give index 5.
          obj.GetComponent<Image>().color = GraphSystemManager.GetLineMaterial(z + x * graphdatas.categories.Length).color;
          obj.transform.GetChild(0).GetComponent<Text>().color = GraphSystemManager.GetLineMaterial(z + x * graphdatas.categories.Length).color;
          string valString = val.ToString("F2");
          // Trailing zeros and then a bare dot are stripped, but only while the text contains '.':
          // 12.50 becomes "12.5" and 3.00 becomes "3".
          while ((valString.EndsWith("0") && valString.Contains(".")) || valString.EndsWith("."))
          {
            valString = valString.Substring(0, valString.Length - 1);
          }
          obj.transform.GetChild(0).GetComponent<Text>().text = valString;
          // Each line is rotated clockwise by three degrees per unit of value, so a value of 10
          // tilts it 30 degrees.
          obj.transform.GetComponent<RectTransform>().localEulerAngles = -Vector3.forward * (float)val * 3f;
        }
      }

      if (_objects.Count > 1)
      {
        // Lines are ordered by the z angle read back from their RectTransform, so that the
        // alternating offsets below follow angular order rather than creation order.
        _objects.Sort(delegate (GameObject x, GameObject y)
        {
          float fx = x.GetComponent<RectTransform>().localEulerAngles.z;
          float fy = y.GetComponent<RectTransform>().localEulerAngles.z;
          return fx.CompareTo(fy);
        });
        for (int i = 0; i < _objects.Count; i++)
        {
          // Even positions move the label 15 units up and odd positions 15 units down, so lines
          // that are next to each other in angle order put their labels on opposite sides.
          int sign = i % 2 == 0 ? 15 : -15;
          _objects[i].transform.GetChild(0).GetComponent<RectTransform>().anchoredPosition = Vector2.up * sign;
        }
      }

      aspectRatioFitter.aspectRatio = 2.0f;
    }

		public override string[] GetLegendElements()
		{
			List<string> result = new List<string>();
			for (int i2 = 0; i2 < graphdatas.groups.Length; i2++)
			{
				for (int i1 = 0; i1 < graphdatas.categories.Length; i1++)
				{
					string l1Name = string.Empty;
					// With one group only the category names are shown, with one category only the
					// group names, and otherwise "group - category"; groups form the outer loop,
					// matching the colour index order.
					if (graphdatas.groups.Length == 1)
					{
						l1Name = graphdatas.categories[i1];
					}
					else if (graphdatas.categories.Length == 1)
					{
						l1Name = graphdatas.groups[i2];
					}
					else
					{
						l1Name = graphdatas.groups[i2] + " - " + graphdatas.categories[i1];
					}
					result.Add(l1Name);
				}
			}

			return result.ToArray();
		}

		/// <summary>
		/// Both angles and the origin are first normalized to [-180, 180), and the normalized angle
		/// farther from the origin is returned; on a tie, angleA is returned.
		/// </summary>
		private float GetMaxAngleDistance(float angleA, float angleB, float origin)
    {
      float distA = ClampAngle180(angleA);
      float distB = ClampAngle180(angleB);
      float tt = ClampAngle180(origin);
	  if (Mathf.Abs(distA - tt) >= Mathf.Abs(distB - tt))
      {
        return distA;
      }
      else
      {
        return distB;
      }
    }
    /// <summary>
    /// Adds or subtracts whole turns until the angle lies in [0, 360); for example, -30 becomes
    /// 330.
    /// </summary>
    private float ClampAngle360(float angle)
    {
      for(; angle < 0; angle += 360)
      {

      }
      for (; angle >= 360; angle -= 360)
      {

      }
      return angle;
    }
    private float ClampAngle180(float angle)
    {
      // The first loop raises the angle to at least 180 and the second lowers it below 180, giving
      // a result in [-180, 180); for example, 200 becomes -160 and 30 stays 30.
      for (; angle < 180; angle += 360)
      {

      }
      for (; angle >= 180; angle -= 360)
      {

      }
      return angle;
    }
    private float ClampAngle90(float angle)
    {
      angle = ClampAngle180(angle);
      // Angles beyond ±90 are flipped by half a turn into [-90, 90]; for example, 120 becomes -60
      // and -100 becomes 80.
      if (angle > 90)
      {
        return angle - 180;
      }
      else if (angle < -90)
      {
        return 180 + angle;
      }
      return angle;
    }
  }

}
