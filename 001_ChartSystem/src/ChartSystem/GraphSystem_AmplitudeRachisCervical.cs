/*
 * Builds chart data for cervical range-of-motion sessions and always uses its own twelve
 * translation entries, discarding the list the caller passes in. The entries cover six movements
 * and their pain variants. With exactly one session and exactly two selected custom parameters, of
 * any graph type, it lays the session out itself. That layout is six categories by the two fixed
 * groups "Amplitudes" and "Seuil de douleurs", stored on every graph entry before the builder for
 * the requested type runs. Any other request goes to GraphSystemBase.CreateGraph with the same
 * twelve entries. Incompatible parameters are reported only when several sessions are compared.
 */
using I2.Loc;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ChartSystem
{
    public class GraphSystem_AmplitudeRachisCervical : GraphSystemBase
    {
        //***********************************************
        // Détermine les uncompatibleParametrs en fonction des paramètres*
        //***********************************************
        public override List<string> GetUncompatibleParameters(string newParameter, List<Session> sessions = null)
        {
            // This follows the same rule as the shoulder version. A null, empty or single-session
            // input always yields an empty list; otherwise the registered group's own list object
            // is returned.
            if (sessions != null && sessions.Count > 1)
            {
                ParametersGroup group = uncompatibleParameters.Find(x => x.parameterName == newParameter);
                if (group == null)
                {
                    return new List<string>();
                }
                else
                {
                    return group.associatedParameters;
                }
            }
            else
            {
                return new List<string>();
            }
        }


        //**************************************
        // Cas spécial : une session, deux groupes (amplitudes et seuil de douleurs)
        //**************************************
        public override void CreateGraph(List<Session> sessions, List<string> selectedCustomParameters, List<string> realsParameters, AModule.GraphType graphType, List<stringLocalized> localizedStrings)
        {
            // Cas spécial
            if (sessions != null && sessions.Count == 1 && selectedCustomParameters.Count == 2)
            {
                // The special case needs exactly one session and exactly two selections, whatever
                // the graph type; three selections take the base path instead.
                Debug.Log("<color=#ff0000>Special graph</color>");

                // The caller's translations are replaced, not extended, so only these twelve keys
                // translate categories on this path. Each key's French text is the key itself.
                localizedStrings = new List<stringLocalized>();

                // Flexion
                stringLocalized value = new stringLocalized();
                // "Flexion" and "Extension" use the same word in both languages.
                value.key = "Flexion";
                value.localized.Add("French", value.key);
                value.localized.Add("English", "Flexion");
                localizedStrings.Add(value);

                // Extension
                value = new stringLocalized();
                value.key = "Extension";
                value.localized.Add("French", value.key);
                value.localized.Add("English", "Extension");
                localizedStrings.Add(value);

                // Rotation Droite
                value = new stringLocalized();
                value.key = "Rotation Droite";
                value.localized.Add("French", value.key);
                value.localized.Add("English", "Right Rotation");
                localizedStrings.Add(value);

                // Rotation Gauche
                value = new stringLocalized();
                value.key = "Rotation Gauche";
                value.localized.Add("French", value.key);
                value.localized.Add("English", "Left Rotation");
                localizedStrings.Add(value);

                // Inclinaison Droite
                value = new stringLocalized();
                value.key = "Inclinaison Droite";
                value.localized.Add("French", value.key);
                value.localized.Add("English", "Right Inclinaison");
                localizedStrings.Add(value);

                // Inclinaison Gauche
                value = new stringLocalized();
                value.key = "Inclinaison Gauche";
                value.localized.Add("French", value.key);
                value.localized.Add("English", "Left Inclinaison");
                localizedStrings.Add(value);

                // Flexion Douleur
                value = new stringLocalized();
                // The pain keys keep "(Douleur)" in their English text as well.
                value.key = "Flexion (Douleur)";
                value.localized.Add("French", value.key);
                value.localized.Add("English", "Flexion (Douleur)");
                localizedStrings.Add(value);

                // Extension Douleur
                value = new stringLocalized();
                value.key = "Extension (Douleur)";
                value.localized.Add("French", value.key);
                value.localized.Add("English", "Extension (Douleur)");
                localizedStrings.Add(value);

                // Rotation Droite Douleur
                value = new stringLocalized();
                value.key = "Rotation Droite (Douleur)";
                value.localized.Add("French", value.key);
                value.localized.Add("English", "Right Rotation (Douleur)");
                localizedStrings.Add(value);

                // Rotation Gauche Douleur
                value = new stringLocalized();
                value.key = "Rotation Gauche (Douleur)";
                value.localized.Add("French", value.key);
                value.localized.Add("English", "Left Rotation (Douleur)");
                localizedStrings.Add(value);

                // Inclinaison Droite Douleur
                value = new stringLocalized();
                value.key = "Inclinaison Droite (Douleur)";
                value.localized.Add("French", value.key);
                value.localized.Add("English", "Right Inclinaison (Douleur)");
                localizedStrings.Add(value);

                // Inclinaison Gauche Douleur
                value = new stringLocalized();
                value.key = "Inclinaison Gauche (Douleur)";
                value.localized.Add("French", value.key);
                value.localized.Add("English", "Left Inclinaison (Douleur)");
                localizedStrings.Add(value);

                Debug.Log("Special graph system for Amplitude : 1 session -> 2 groups");

                // Asicsies à remplir pour répondre à la demande
                string[] suffixes = null;
                string[] categories = null;
                string[] groups = null;
                float[] values = null;

                // Sorting in place also reorders the caller's list. Value row i follows this
                // sorted order, while the group labels below are placed by fixed name. When
                // "Amplitudes" and "Seuil de douleurs" are the selections, sorting puts
                // "Amplitudes" first, which lines each value row up with its label.
                selectedCustomParameters.Sort((string x, string y) => x.CompareTo(y));

                // Categories
                categories = new string[6];
                for (int i = 0; i < 6; i++)
                {
                    // The category labels come from the first six realsParameters, so that list
                    // needs at least six entries.
                    categories[i] = LocalizeParameter(realsParameters[i], localizedStrings);
                }

                // Groups
                groups = new string[2];
                // French labels are used only when the current I2 language is exactly "French".
                // Both customParameters entries must exist, or reading localization on a null Find
                // result throws.
                if (LocalizationManager.CurrentLanguage == "French")
                {
                    groups[0] = customParameters.Find(x => x.parameterName == "Amplitudes").localization.French;
                    groups[1] = customParameters.Find(x => x.parameterName == "Seuil de douleurs").localization.French;
                }
                else
                {
                    groups[0] = customParameters.Find(x => x.parameterName == "Amplitudes").localization.English;
                    groups[1] = customParameters.Find(x => x.parameterName == "Seuil de douleurs").localization.English;
                }

                // Values
                values = new float[12];
                // Twelve slots hold six categories by two groups. Each selection uses the first
                // customParameters entry whose name contains it, so a selection with no match
                // leaves its slots at 0.
                for (int i = 0; i < selectedCustomParameters.Count; i++)
                {
                    ParametersGroup group = customParameters.Find(x => x.parameterName.Contains(selectedCustomParameters[i]));

                    if (group != null)
                    {
                        for (int j = 0; j < group.associatedParameters.Count; j++)
                        {
                            // Each associated parameter is read from the single session using
                            // parameterType. GetIndexFrom2D turns j, i and the group's parameter
                            // count into the slot.
                            values[GetIndexFrom2D(j, i, group.associatedParameters.Count)] = GetValue(sessions[0], group.associatedParameters[j], parameterType);
                        }
                    }
                }

                // Every graph entry receives the same arrays, and suffixes stays null.
                for (int i = 0; i < graph.Length; i++)
                {
                    graph[i].graphdatas = new GraphDatas
                    {
                        categories = categories,
                        groups = groups,
                        values = values,
                        sessions = sessions.ToArray(),
                        suffixes = suffixes
                    };
                }

                // Création du graphe selon son type
                if (graphType == AModule.GraphType.HISTOGRAM)
                {
                    // The requested type picks the builder. A type other than these four builds
                    // nothing on this path.
                    CreateHistogramGraph(sessions);
                }
                if (graphType == AModule.GraphType.LINECHART)
                {
                    CreateLinesGraph(sessions);
                }
                if (graphType == AModule.GraphType.RADAR)
                {
                    CreateRadarGraph(sessions);
                }
                if (graphType == AModule.GraphType.VVSCHART)
                {
                    CreateVVSGraph(sessions);
                }
            }
            // Cas normal pour les autres systèmes de graphes
            else
            {
                Debug.Log("<color=#ff0000>Normal graph : " + (sessions != null) + " " + sessions.Count + " " + selectedCustomParameters.Count + "</color>");

                // The normal path builds the same twelve keys, so the base layout translates
                // categories with them instead of the caller's list.
                localizedStrings = new List<stringLocalized>();

                // Flexion
                stringLocalized value = new stringLocalized();
                value.key = "Flexion";
                value.localized.Add("French", value.key);
                value.localized.Add("English", "Flexion");
                localizedStrings.Add(value);

                // Extension
                value = new stringLocalized();
                value.key = "Extension";
                value.localized.Add("French", value.key);
                value.localized.Add("English", "Extension");
                localizedStrings.Add(value);

                // Rotation Droite
                value = new stringLocalized();
                value.key = "Rotation Droite";
                value.localized.Add("French", value.key);
                value.localized.Add("English", "Right Rotation");
                localizedStrings.Add(value);

                // Rotation Gauche
                value = new stringLocalized();
                value.key = "Rotation Gauche";
                value.localized.Add("French", value.key);
                value.localized.Add("English", "Left Rotation");
                localizedStrings.Add(value);

                // Inclinaison Droite
                value = new stringLocalized();
                value.key = "Inclinaison Droite";
                value.localized.Add("French", value.key);
                value.localized.Add("English", "Right Inclinaison");
                localizedStrings.Add(value);

                // Inclinaison Gauche
                value = new stringLocalized();
                value.key = "Inclinaison Gauche";
                value.localized.Add("French", value.key);
                value.localized.Add("English", "Left Inclinaison");
                localizedStrings.Add(value);

                // Flexion Douleur
                value = new stringLocalized();
                value.key = "Flexion (Douleur)";
                value.localized.Add("French", value.key);
                value.localized.Add("English", "Flexion (Douleur)");
                localizedStrings.Add(value);

                // Extension Douleur
                value = new stringLocalized();
                value.key = "Extension (Douleur)";
                value.localized.Add("French", value.key);
                value.localized.Add("English", "Extension (Douleur)");
                localizedStrings.Add(value);

                // Rotation Droite Douleur
                value = new stringLocalized();
                value.key = "Rotation Droite (Douleur)";
                value.localized.Add("French", value.key);
                value.localized.Add("English", "Right Rotation (Douleur)");
                localizedStrings.Add(value);

                // Rotation Gauche Douleur
                value = new stringLocalized();
                value.key = "Rotation Gauche (Douleur)";
                value.localized.Add("French", value.key);
                value.localized.Add("English", "Left Rotation (Douleur)");
                localizedStrings.Add(value);

                // Inclinaison Droite Douleur
                value = new stringLocalized();
                value.key = "Inclinaison Droite (Douleur)";
                value.localized.Add("French", value.key);
                value.localized.Add("English", "Right Inclinaison (Douleur)");
                localizedStrings.Add(value);

                // Inclinaison Gauche Douleur
                value = new stringLocalized();
                value.key = "Inclinaison Gauche (Douleur)";
                value.localized.Add("French", value.key);
                value.localized.Add("English", "Left Inclinaison (Douleur)");
                localizedStrings.Add(value);

                // The base builder receives the replaced list, so translations from the caller
                // never reach it through this class.
                base.CreateGraph(sessions, selectedCustomParameters, realsParameters, graphType, localizedStrings);
            }
        }
    }
}
