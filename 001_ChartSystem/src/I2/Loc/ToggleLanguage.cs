/*
 * Three seconds after Start, and every three seconds after that, finds the current language among
 * all languages and computes the next index, wrapping so that with three languages index 2 becomes
 * 0; a language not in the list gives 0.
 */
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
	public class ToggleLanguage : MonoBehaviour
	{
		void Start() {
			
			Invoke( "test", 3);
		}

		void test() {
			var languages = LocalizationManager.GetAllLanguages(true);
			var idx = languages.IndexOf( LocalizationManager.CurrentLanguage );
			if (idx == -1) idx = 0;
			else
				idx = (idx + 1) % (languages.Count);
			Invoke( "test", 3);
		}
    }
}
