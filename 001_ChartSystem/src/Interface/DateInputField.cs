/*
 * Splits a slash-separated date across three input fields, taken as day, month and year. Joins
 * them back with slashes, padding single-character parts with a leading zero.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Interface
{
    public class DateInputField : MonoBehaviour
    {
        public InputField[] inputs;
        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }


        public void SetText(string text)
        {
            var s = text.Split('/');
            for (int i = 0; i < inputs.Length; i++)
            {
                // Missing parts blank their fields and extra parts are ignored; for example,
                // "5/12" fills day and month and clears the year.
                if (s.Length > i)
                {
                    inputs[i].text = s[i];
                }
                else
                {
                    inputs[i].text = string.Empty;
                }
            }
        }

        public string GetText()
        {
            string d = inputs[0].text;
            string m = inputs[1].text;
            string y = inputs[2].text;
            // For example, fields 5, 3 and 2020 give "05/03/2020"; empty parts stay empty.
            if (d.Length == 1)
                d = "0" + d;
            if (m.Length == 1)
                m = "0" + m;
            if (y.Length == 1)
                y = "0" + y;
            return d + "/" + m + "/" + y;
        }
    }
}
