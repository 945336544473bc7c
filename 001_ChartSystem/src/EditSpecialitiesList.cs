/*
 * Keeps a panel for editing the scene's speciality list in step with that list. Each frame it
 * rebuilds and sorts the search dropdown's options, and it shows the rename field and the remove
 * and rename buttons only while the search text exactly names an existing speciality. Rename and
 * Remove act on the first speciality found that way.
 */
using UnityEngine;
using Interface;
using UnityEngine.UI;
using System.Collections.Generic;

public class EditSpecialitiesList : MonoBehaviour {

	public InputField newSpeciality;
	public InputFieldDropdown searchSpeciality;
	public InputField newName;
	public Button add;
	public Button remove;
	public Button rename;

	// Update is called once per frame
	void Update ()
	{
		ASpeciality speciality = InterfaceManager.singleton.sceneScript.GPManager.specialities.Find(x => x.value == searchSpeciality.inputField.text);
		newName.gameObject.SetActive(speciality != null);
		remove.gameObject.SetActive(speciality != null);
		rename.gameObject.SetActive(speciality != null);
		searchSpeciality.options.Clear();
		foreach(ASpeciality item in InterfaceManager.singleton.sceneScript.GPManager.specialities)
		{
			searchSpeciality.options.Add(item.value);
		}
		searchSpeciality.options.Sort((x,y)=>x.CompareTo(y));
	}

	void OnEnable()
	{
	}

	public void Add()
	{
		// Only an empty string is refused, so a name that already exists is added again as a
		// separate entry.
		if(newSpeciality.text != string.Empty)
		{
			InterfaceManager.singleton.sceneScript.GPManager.specialities.Add(new ASpeciality(newSpeciality.text));
			OnEnable();
		}
	}

	public void Rename()
	{
		ASpeciality speciality = InterfaceManager.singleton.sceneScript.GPManager.specialities.Find(x=>x.value == searchSpeciality.inputField.text);
		if(speciality != null && newName.text != null)
		{
			speciality.Rename(newName.text);
		}
	}

	public void Remove()
	{	
		ASpeciality speciality = InterfaceManager.singleton.sceneScript.GPManager.specialities.Find(x=>x.value == searchSpeciality.inputField.text);
		if(speciality != null)
		{
			speciality.Remove();
		}
	}
	
}
