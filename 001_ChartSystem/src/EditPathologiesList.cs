/*
 * Keeps a panel for editing the scene's pathology list in step with that list. Each frame it
 * rebuilds and sorts the search dropdown's options, and it shows the rename field and the remove
 * and rename buttons only while the search text names an existing pathology. Add, Rename and
 * Remove then act on the pathology found by that same lookup.
 */
using UnityEngine;
using Interface;
using UnityEngine.UI;
using System.Collections.Generic;

public class EditPathologiesList : MonoBehaviour {

	public InputField newPathologie;
	public InputFieldDropdown searchPathologie;
	public InputField newName;
	public Button add;
	public Button remove;
	public Button rename;

	// Update is called once per frame
	void Update ()
	{
		// The match is exact and case-sensitive, and Find returns the first hit, so when two
		// entries share a value only the first can be renamed or removed.
		APathologie pathologie = InterfaceManager.singleton.sceneScript.GPManager.pathologies.Find(x => x.value == searchPathologie.inputField.text);
		newName.gameObject.SetActive(pathologie != null);
		remove.gameObject.SetActive(pathologie != null);
		rename.gameObject.SetActive(pathologie != null);
		searchPathologie.options.Clear();
		foreach(APathologie item in InterfaceManager.singleton.sceneScript.GPManager.pathologies)
		{
			searchPathologie.options.Add(item.value);
		}
		searchPathologie.options.Sort((x,y)=>x.CompareTo(y));
	}

	void OnEnable()
	{
	}

	public void Add()
	{
		if(newPathologie.text != string.Empty)
		{
			InterfaceManager.singleton.sceneScript.GPManager.pathologies.Add(new APathologie(newPathologie.text));
			OnEnable();
		}

	}

	public void Rename()
	{
		APathologie pathologie = InterfaceManager.singleton.sceneScript.GPManager.pathologies.Find(x => x.value == searchPathologie.inputField.text);
		if(pathologie != null && newName.text != null)
		{
			pathologie.Rename(newName.text);
		}
	}

	public void Remove()
	{	
		APathologie pathologie = InterfaceManager.singleton.sceneScript.GPManager.pathologies.Find(x => x.value == searchPathologie.inputField.text);
		if(pathologie != null)
		{
			pathologie.Remove();
		}
	}

}
