/*
 * Builds chart data for shoulder range-of-motion sessions on a Unity component that copies its
 * configuration from a GraphSystem_Default at Start. CreateGraph first rewrites each session's
 * parameter dictionary. ReplaceNames and ReplaceNamesPain turn the "Mouvement N gauche/droite"
 * keys and their "douleur" variants into French movement labels. CreateGraph then merges the
 * caller's translations with the 24 label entries from GetLocalizedStrings. A radar request for
 * one session with several selected custom parameters is laid out here as six categories by one
 * group per selection. Every other request goes to GraphSystemBase.CreateGraph with the merged
 * translations.
 */
using I2.Loc;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ChartSystem
{
    /// <summary>
    /// ExecuteInEditMode makes Unity run Start in the editor as well as in play mode, so the copied
    /// configuration also appears while the scene is being edited.
    /// </summary>
    [ExecuteInEditMode]
    public class GraphSystem_Amplitude : GraphSystemBase
    {
        /// <summary>
        /// Takes the shared configuration from a GraphSystem_Default on the same GameObject. The
        /// graph array and the parameter lists are assigned directly, not duplicated here, so both
        /// components end up pointing at the same objects. If there is no such component, every
        /// field keeps the value this component already had.
        /// </summary>
        private void Start()
        {
            // Récupération des informations du systeme GraphSystem_Default
            GraphSystem_Default copy = GetComponent<GraphSystem_Default>();
            // Unity's bool conversion on components is false both for a missing component and for
            // a destroyed one.
            if (copy)
            {
                graph = copy.graph;
                parameterType = copy.parameterType;
                autorizedGraphTypes = copy.autorizedGraphTypes;
                BaseGraph = copy.BaseGraph;
                sortParameters = copy.sortParameters;
                sortAlphabetically = copy.sortAlphabetically;
                useCustomParameters = copy.useCustomParameters;
                customParameters = copy.customParameters;
                uncompatibleParameters = copy.uncompatibleParameters;
            }
        }


        //***********************************************
        // Détermine les uncompatibleParametrs en fonction des paramètres*
        //***********************************************
        public override List<string> GetUncompatibleParameters(string newParameter, List<Session> sessions = null)
        {
            // Incompatibilities are only checked when several sessions are compared. With null,
            // zero or one session the answer is always an empty list, whatever the parameter.
            if (sessions != null && sessions.Count > 1)
            {
                // Looks up the group registered under exactly this name. An unknown name yields an
                // empty list rather than null.
                ParametersGroup group = uncompatibleParameters.Find(x => x.parameterName == newParameter);
                if (group == null)
                {
                    return new List<string>();
                }
                else
                {
                    // This returns the group's own list object, so a caller that edits the result
                    // also changes the stored configuration for later calls.
                    return group.associatedParameters;
                }
            }
            else
            {
                return new List<string>();
            }
        }


        //***************************************
        // Retourne la liste des paramètres affichés correspondants
        //**************************************
        public override List<stringLocalized> GetParameters(List<Session> selectedSessions = null, ParameterType selectedParameterType = ParameterType.FINALS)
        {
            // Both arguments are ignored. The entries offered are always the first four
            // customParameters, so customParameters must hold at least four entries or the
            // indexing below throws.
            List<stringLocalized> parameters = new List<stringLocalized>();

            // Remplissage des noms
            for (int i = 0; i < 4; i++)
            {
                // The parameter name becomes the lookup key, and the group's French and English
                // localization fields become its two language entries.
                stringLocalized value = new stringLocalized();
                value.key = customParameters[i].parameterName;
                value.localized.Add("French", customParameters[i].localization.French);
                value.localized.Add("English", customParameters[i].localization.English);

                parameters.Add(value);
            }

            Debug.Log("<b>Parameters : " + parameters.Count + "</b>");

            // The four entries go through SortList before they are returned, so the caller sees
            // that method's order rather than customParameters order.
            return SortList(parameters);
        }


        //**************************************
        // Cas spécial radar : une session, plusieurs groupes de paramètres
        //**************************************
        public override void CreateGraph(List<Session> sessions, List<string> selectedCustomParameters, List<string> realsParameters, AModule.GraphType graphType, List<stringLocalized> localizedStrings)
        {
            // Renomme les paramètres qui nécessitent d'être remplacés (1 Gauche - 1 Gauche douleur)
            // et remplace les paramètres existants
            foreach (Session session in sessions)
            {
                // Entries are collected into a new dictionary and swapped in after the loop, so
                // the session's own dictionary is not altered while it is being enumerated.
                Dictionary<string, AParameter> parameters = new Dictionary<string, AParameter>();

                // Each entry is tried in a fixed order: the plain movement renames, then the pain
                // renames, and finally a copy under its original key. Example: "Mouvement 1 gauche
                // douleur" equals no ReplaceNames key, so it falls to ReplaceNamesPain and is
                // stored as "Elévation latérale gauche (douleur)".
                foreach (KeyValuePair<string, AParameter> element in session.OutputValues.SessionParametersManager.ParameterManager.Parameters)
                {
                    if (ReplaceNames(element, parameters) == false)
                    {
                        if (ReplaceNamesPain(element, parameters) == false)
                        {
                            // Unrenamed entries keep their key. The add-or-overwrite form replaces
                            // anything already stored under that key, including a renamed
                            // parameter whose label is the same text, instead of throwing.
                            if (parameters.ContainsKey(element.Key) == false)
                            {
                                parameters.Add(element.Key, element.Value);
                            }
                            else
                            {
                                parameters[element.Key] = element.Value;
                            }
                        }
                    }
                }

                // The renamed dictionary replaces the session's own, so the change persists on the
                // Session object. On a later call the keys are already labels, match no rename,
                // and pass through unchanged.
                session.OutputValues.SessionParametersManager.ParameterManager.Parameters = parameters;
            }

            // Combine les clés de traductions avec des clés locales (prévues dans le code)
            List<stringLocalized> locals = localizedStrings.Union(GetLocalizedStrings()).ToList();

            // Cas spécial uniquement pour GRAPH RADAR
            if (graphType == AModule.GraphType.RADAR && sessions != null && sessions.Count == 1 && selectedCustomParameters.Count > 1)
            {
                // Reached only for a radar request with exactly one session and at least two
                // selected custom parameters. The categories are translated with locals, which is
                // the caller's list followed by the 24 label entries from GetLocalizedStrings,
                // combined by Union.
                Debug.Log("<b>Special graph system for Amplitude : 1 session -> 2 groups</b>");

                // Asicsies à remplir pour répondre à la demande
                string[] suffixes = null;
                // suffixes stays null and is handed to GraphDatas that way. The other three arrays
                // are sized and filled below.
                string[] categories = null;
                string[] groups = null;
                float[] values = null;

                // The list is sorted in place, which also reorders the caller's list. Both the
                // group labels and the value rows follow this one order, so group i names the same
                // selection whose values fill row i.
                selectedCustomParameters.Sort((string x, string y) => x.CompareTo(y));

                // Categories
                categories = new string[6];
                for (int i = 0; i < 6; i++)
                {
                    // Only the first six realsParameters become categories, so that list needs at
                    // least six entries. LocalizeParameter translates each one through locals.
                    categories[i] = LocalizeParameter(realsParameters[i], locals);

                    Debug.Log("Categorie " + categories[i]);
                }

                // Groups
                int position = 0;
                // There is one group per selection. Labels are French only when the current I2
                // language is exactly "French", and English for any other language.
                groups = new string[selectedCustomParameters.Count];
                if (LocalizationManager.CurrentLanguage == "French")
                {
                    foreach (string parameterName in selectedCustomParameters)
                    {
                        // The exact-name Find must succeed for every selection; otherwise reading
                        // localization on the null result throws.
                        groups[position] = customParameters.Find(x => x.parameterName == parameterName).localization.French;

                        Debug.Log("Groupe " + groups[position]);

                        position++;
                    }
                }
                else
                {
                    foreach (string parameterName in selectedCustomParameters)
                    {
                        // This branch matches the French one except that it reads the English
                        // localization field.
                        groups[position] = customParameters.Find(x => x.parameterName == parameterName).localization.English;

                        Debug.Log("Groupe " + groups[position]);

                        position++;
                    }
                }

                // Values
                values = new float[6 * groups.Length];
                // values holds six categories per group, so two selections give 12 floats. Each
                // selection is filled from its group's associatedParameters, read from the single
                // session using this component's parameterType.
                for (int i = 0; i < selectedCustomParameters.Count; i++)
                {
                    // This search takes the first customParameters entry whose name contains the
                    // selected name, not the one with an equal name. When nothing matches, that
                    // group's slots stay at 0.
                    ParametersGroup group = customParameters.Find(x => x.parameterName.Contains(selectedCustomParameters[i]));

                    if (group != null)
                    {
                        for (int j = 0; j < group.associatedParameters.Count; j++)
                        {
                            // GetIndexFrom2D turns the parameter index j, the group index i and
                            // the group's parameter count into the flat slot inside values.
                            values[GetIndexFrom2D(j, i, group.associatedParameters.Count)] = GetValue(sessions[0], group.associatedParameters[j], parameterType);

                            Debug.Log(selectedCustomParameters[i] + " - " + group.associatedParameters[j] + " : " + values[GetIndexFrom2D(j, i, group.associatedParameters.Count)]);
                        }
                    }
                }

                // Every entry of graph receives a GraphDatas holding the same categories, groups,
                // values and session arrays.
                for (int i = 0; i < graph.Length; i++)
                {
                    graph[i].graphdatas = new GraphDatas()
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
                Debug.Log("<b>Default graph for AmplitudeVR</b>");

                // Every other request uses the base layout, but with locals instead of the
                // caller's list, so the renamed labels can still be translated.
                base.CreateGraph(sessions, selectedCustomParameters, realsParameters, graphType, locals);
            }
        }


        /// <summary>
        /// Clé de traductions pour les paramètres spécifiques : renommés et recomposés
        /// </summary>
        private IEnumerable<stringLocalized> GetLocalizedStrings()
        {
            // Produces one translation entry per renamed label: the French text is the label
            // itself and the English text comes from GetTranslation. GetTranslation returns its
            // input while "French" is the current language. So under French both entries hold the
            // same text, for example "Abduction gauche" twice.
            List<stringLocalized> localizedStrings = new List<stringLocalized>();

            // These 24 labels must match, character for character, the French names written by
            // ReplaceNames and ReplaceNamesPain, because those names are the keys of the renamed
            // parameters.
            List<string> names = new List<string>();
            names.Add("Elévation latérale gauche");
            names.Add("Elévation antérieure gauche");
            names.Add("Extension gauche");
            names.Add("Abduction gauche");
            names.Add("Rotation externe gauche");
            names.Add("Rotation interne gauche");
            names.Add("Elévation latérale droite");
            names.Add("Elévation antérieure droite");
            names.Add("Extension droite");
            names.Add("Abduction droite");
            names.Add("Rotation externe droite");
            names.Add("Rotation interne droite");
            names.Add("Elévation latérale gauche (douleur)");
            names.Add("Elévation antérieure gauche (douleur)");
            names.Add("Extension gauche (douleur)");
            names.Add("Abduction gauche (douleur)");
            names.Add("Rotation externe gauche (douleur)");
            names.Add("Rotation interne gauche (douleur)");
            names.Add("Elévation latérale droite (douleur)");
            names.Add("Elévation antérieure droite (douleur)");
            names.Add("Extension droite (douleur)");
            names.Add("Abduction droite (douleur)");
            names.Add("Rotation externe droite (douleur)");
            names.Add("Rotation interne droite (douleur)");

            // Lie les clés avec leurs traductions
            foreach (string name in names)
            {
                // The key is the label, which is the same text the renamed parameter is stored
                // under. That lets LocalizeParameter match categories that use it.
                stringLocalized stringLocalized = new stringLocalized();
                stringLocalized.key = name;
                stringLocalized.localized.Add("French", name);
                stringLocalized.localized.Add("English", GetTranslation(name));

                localizedStrings.Add(stringLocalized);
            }

            // CreateGraph unions this result onto the caller's translations, so these entries come
            // after the caller's ones.
            return localizedStrings;
        }


        //Amplitude * Renommage Flexion => Elevation latérale
        private bool ReplaceNames(KeyValuePair<string, AParameter> element, Dictionary<string, AParameter> dictionary)
        {
            // Flexion
            if (element.Key == "Mouvement 1 gauche")
            {
                // Recognises the twelve plain movement keys, "Mouvement 1" to "Mouvement 6" for
                // gauche and droite, by exact string equality, so "douleur" keys never match here.
                // On a match it rewrites the parameter's Name, stores the parameter in dictionary
                // under its French label and returns true.
                AParameter value = element.Value;

                // Name is cleared first so that it ends up holding only these two language
                // entries.
                value.Name.Clear();
                value.Name.Add("French", "Elévation latérale gauche");
                value.Name.Add("English", "Lateral elevation left");

                // The French label is the new dictionary key; for example "Mouvement 1 gauche" is
                // stored as "Elévation latérale gauche". If that label is already present, this
                // parameter overwrites it.
                if (dictionary.ContainsKey(value.Name["French"]) == false)
                {
                    dictionary.Add(value.Name["French"], value);
                }
                else
                {
                    dictionary[value.Name["French"]] = value;
                }

                // true tells CreateGraph the entry is already stored and must not be tried against
                // the pain names or copied again.
                return true;
            }
            // Extension
            else if (element.Key == "Mouvement 2 gauche")
            {
                // Each branch repeats the same steps with its own label pair. Adding a movement
                // means adding a branch here plus the matching label in GetLocalizedStrings and
                // GetTranslation.
                AParameter value = element.Value;

                value.Name.Clear();
                value.Name.Add("French", "Elévation antérieure gauche");
                value.Name.Add("English", "Anterior elevation left");

                if (dictionary.ContainsKey(value.Name["French"]) == false)
                {
                    dictionary.Add(value.Name["French"], value);
                }
                else
                {
                    dictionary[value.Name["French"]] = value;
                }

                return true;
            }
            else if (element.Key == "Mouvement 3 gauche")
            {
                AParameter value = element.Value;

                value.Name.Clear();
                value.Name.Add("French", "Extension gauche");
                value.Name.Add("English", "Extension left");

                if (dictionary.ContainsKey(value.Name["French"]) == false)
                {
                    dictionary.Add(value.Name["French"], value);
                }
                else
                {
                    dictionary[value.Name["French"]] = value;
                }

                return true;
            }
            else if (element.Key == "Mouvement 4 gauche")
            {
                AParameter value = element.Value;

                value.Name.Clear();
                value.Name.Add("French", "Abduction gauche");
                value.Name.Add("English", "Abduction left");

                if (dictionary.ContainsKey(value.Name["French"]) == false)
                {
                    dictionary.Add(value.Name["French"], value);
                }
                else
                {
                    dictionary[value.Name["French"]] = value;
                }

                return true;
            }
            else if (element.Key == "Mouvement 5 gauche")
            {
                AParameter value = element.Value;

                value.Name.Clear();
                value.Name.Add("French", "Rotation externe gauche");
                value.Name.Add("English", "External rotation left");

                if (dictionary.ContainsKey(value.Name["French"]) == false)
                {
                    dictionary.Add(value.Name["French"], value);
                }
                else
                {
                    dictionary[value.Name["French"]] = value;
                }

                return true;
            }
            else if (element.Key == "Mouvement 6 gauche")
            {
                AParameter value = element.Value;

                value.Name.Clear();
                value.Name.Add("French", "Rotation interne gauche");
                value.Name.Add("English", "Internal rotation left");

                if (dictionary.ContainsKey(value.Name["French"]) == false)
                {
                    dictionary.Add(value.Name["French"], value);
                }
                else
                {
                    dictionary[value.Name["French"]] = value;
                }

                return true;
            }
            // Flexion
            else if (element.Key == "Mouvement 1 droite")
            {
                // The right-side keys mirror the left-side ones, with "droite" in the French label
                // and "right" in the English one.
                AParameter value = element.Value;

                value.Name.Clear();
                value.Name.Add("French", "Elévation latérale droite");
                value.Name.Add("English", "Lateral elevation right");

                if (dictionary.ContainsKey(value.Name["French"]) == false)
                {
                    dictionary.Add(value.Name["French"], value);
                }
                else
                {
                    dictionary[value.Name["French"]] = value;
                }

                return true;
            }
            // Extension
            else if (element.Key == "Mouvement 2 droite")
            {
                AParameter value = element.Value;

                value.Name.Clear();
                value.Name.Add("French", "Elévation antérieure droite");
                value.Name.Add("English", "Anterior elevation right");

                if (dictionary.ContainsKey(value.Name["French"]) == false)
                {
                    dictionary.Add(value.Name["French"], value);
                }
                else
                {
                    dictionary[value.Name["French"]] = value;
                }

                return true;
            }
            else if (element.Key == "Mouvement 3 droite")
            {
                AParameter value = element.Value;

                value.Name.Clear();
                value.Name.Add("French", "Extension droite");
                value.Name.Add("English", "Extension right");

                if (dictionary.ContainsKey(value.Name["French"]) == false)
                {
                    dictionary.Add(value.Name["French"], value);
                }
                else
                {
                    dictionary[value.Name["French"]] = value;
                }

                return true;
            }
            else if (element.Key == "Mouvement 4 droite")
            {
                AParameter value = element.Value;

                value.Name.Clear();
                value.Name.Add("French", "Abduction droite");
                value.Name.Add("English", "Abduction right");

                if (dictionary.ContainsKey(value.Name["French"]) == false)
                {
                    dictionary.Add(value.Name["French"], value);
                }
                else
                {
                    dictionary[value.Name["French"]] = value;
                }

                return true;
            }
            else if (element.Key == "Mouvement 5 droite")
            {
                AParameter value = element.Value;

                value.Name.Clear();
                value.Name.Add("French", "Rotation externe droite");
                value.Name.Add("English", "External rotation right");

                if (dictionary.ContainsKey(value.Name["French"]) == false)
                {
                    dictionary.Add(value.Name["French"], value);
                }
                else
                {
                    dictionary[value.Name["French"]] = value;
                }

                return true;
            }
            else if (element.Key == "Mouvement 6 droite")
            {
                AParameter value = element.Value;

                value.Name.Clear();
                value.Name.Add("French", "Rotation interne droite");
                value.Name.Add("English", "Internal rotation right");

                if (dictionary.ContainsKey(value.Name["French"]) == false)
                {
                    dictionary.Add(value.Name["French"], value);
                }
                else
                {
                    dictionary[value.Name["French"]] = value;
                }

                return true;
            }
            else
            {
                // false sends the entry on to ReplaceNamesPain.
                return false;
            }
        }


        //Amplitude * Renommage Flexion => Elevation latérale
        private bool ReplaceNamesPain(KeyValuePair<string, AParameter> element, Dictionary<string, AParameter> dictionary)
        {
            // Flexion
            if (element.Key == "Mouvement 1 gauche douleur")
            {
                // Same pattern as ReplaceNames, applied to the twelve "douleur" keys. French
                // labels gain " (douleur)" and English labels gain " (pain)". For example,
                // "Mouvement 4 droite douleur" is stored as "Abduction droite (douleur)".
                AParameter value = element.Value;

                value.Name.Clear();
                value.Name.Add("French", "Elévation latérale gauche (douleur)");
                value.Name.Add("English", "Lateral elevation left (pain)");

                if (dictionary.ContainsKey(value.Name["French"]) == false)
                {
                    dictionary.Add(value.Name["French"], value);
                }
                else
                {
                    dictionary[value.Name["French"]] = value;
                }

                return true;
            }
            // Extension
            else if (element.Key == "Mouvement 2 gauche douleur")
            {
                AParameter value = element.Value;

                value.Name.Clear();
                value.Name.Add("French", "Elévation antérieure gauche (douleur)");
                value.Name.Add("English", "Anterior elevation left (pain)");

                if (dictionary.ContainsKey(value.Name["French"]) == false)
                {
                    dictionary.Add(value.Name["French"], value);
                }
                else
                {
                    dictionary[value.Name["French"]] = value;
                }

                return true;
            }
            else if (element.Key == "Mouvement 3 gauche douleur")
            {
                AParameter value = element.Value;

                value.Name.Clear();
                value.Name.Add("French", "Extension gauche (douleur)");
                value.Name.Add("English", "Extension left (pain)");

                if (dictionary.ContainsKey(value.Name["French"]) == false)
                {
                    dictionary.Add(value.Name["French"], value);
                }
                else
                {
                    dictionary[value.Name["French"]] = value;
                }

                return true;
            }
            else if (element.Key == "Mouvement 4 gauche douleur")
            {
                AParameter value = element.Value;

                value.Name.Clear();
                value.Name.Add("French", "Abduction gauche (douleur)");
                value.Name.Add("English", "Abduction left (pain)");

                if (dictionary.ContainsKey(value.Name["French"]) == false)
                {
                    dictionary.Add(value.Name["French"], value);
                }
                else
                {
                    dictionary[value.Name["French"]] = value;
                }

                return true;
            }
            else if (element.Key == "Mouvement 5 gauche douleur")
            {
                AParameter value = element.Value;

                value.Name.Clear();
                value.Name.Add("French", "Rotation externe gauche (douleur)");
                value.Name.Add("English", "External rotation left (pain)");

                if (dictionary.ContainsKey(value.Name["French"]) == false)
                {
                    dictionary.Add(value.Name["French"], value);
                }
                else
                {
                    dictionary[value.Name["French"]] = value;
                }

                return true;
            }
            else if (element.Key == "Mouvement 6 gauche douleur")
            {
                AParameter value = element.Value;

                value.Name.Clear();
                value.Name.Add("French", "Rotation interne gauche (douleur)");
                value.Name.Add("English", "Internal rotation left (pain)");

                if (dictionary.ContainsKey(value.Name["French"]) == false)
                {
                    dictionary.Add(value.Name["French"], value);
                }
                else
                {
                    dictionary[value.Name["French"]] = value;
                }

                return true;
            }
            // Flexion
            else if (element.Key == "Mouvement 1 droite douleur")
            {
                AParameter value = element.Value;

                value.Name.Clear();
                value.Name.Add("French", "Elévation latérale droite (douleur)");
                value.Name.Add("English", "Lateral elevation right (pain)");

                if (dictionary.ContainsKey(value.Name["French"]) == false)
                {
                    dictionary.Add(value.Name["French"], value);
                }
                else
                {
                    dictionary[value.Name["French"]] = value;
                }

                return true;
            }
            // Extension
            else if (element.Key == "Mouvement 2 droite douleur")
            {
                AParameter value = element.Value;

                value.Name.Clear();
                value.Name.Add("French", "Elévation antérieure droite (douleur)");
                value.Name.Add("English", "Anterior elevation right (pain)");

                if (dictionary.ContainsKey(value.Name["French"]) == false)
                {
                    dictionary.Add(value.Name["French"], value);
                }
                else
                {
                    dictionary[value.Name["French"]] = value;
                }

                return true;
            }
            else if (element.Key == "Mouvement 3 droite douleur")
            {
                AParameter value = element.Value;

                value.Name.Clear();
                value.Name.Add("French", "Extension droite (douleur)");
                value.Name.Add("English", "Extension right (pain)");

                if (dictionary.ContainsKey(value.Name["French"]) == false)
                {
                    dictionary.Add(value.Name["French"], value);
                }
                else
                {
                    dictionary[value.Name["French"]] = value;
                }

                return true;
            }
            else if (element.Key == "Mouvement 4 droite douleur")
            {
                AParameter value = element.Value;

                value.Name.Clear();
                value.Name.Add("French", "Abduction droite (douleur)");
                value.Name.Add("English", "Abduction right (pain)");

                if (dictionary.ContainsKey(value.Name["French"]) == false)
                {
                    dictionary.Add(value.Name["French"], value);
                }
                else
                {
                    dictionary[value.Name["French"]] = value;
                }
                return true;
            }
            else if (element.Key == "Mouvement 5 droite douleur")
            {
                AParameter value = element.Value;

                value.Name.Clear();
                value.Name.Add("French", "Rotation externe droite (douleur)");
                value.Name.Add("English", "External rotation right (pain)");

                if (dictionary.ContainsKey(value.Name["French"]) == false)
                {
                    dictionary.Add(value.Name["French"], value);
                }
                else
                {
                    dictionary[value.Name["French"]] = value;
                }

                return true;
            }
            else if (element.Key == "Mouvement 6 droite douleur")
            {
                AParameter value = element.Value;

                value.Name.Clear();
                value.Name.Add("French", "Rotation interne droite (douleur)");
                value.Name.Add("English", "Internal rotation right (pain)");

                if (dictionary.ContainsKey(value.Name["French"]) == false)
                {
                    dictionary.Add(value.Name["French"], value);
                }
                else
                {
                    dictionary[value.Name["French"]] = value;
                }

                return true;
            }
            else
            {
                // false lets CreateGraph keep the entry under its original key.
                return false;
            }
        }


        /// <summary>
        /// Static English lookup for the 24 renamed labels. It depends on the current I2 language
        /// rather than on a language argument.
        /// </summary>
        public static string GetTranslation(string name)
        {
            // France
            if (LocalizationManager.CurrentLanguage == "French")
            {
                // With "French" active the label is already in the right language and is returned
                // as is.
                return name;
            }

            // Angleterre
            else
            {
                // For any other language, a known label gets its English text. The checks are
                // exact comparisons, so a label that differs in accents or spacing is not
                // recognised.
                if (name == "Elévation latérale gauche") return "Lateral elevation left";
                if (name == "Elévation antérieure gauche") return "Anterior elevation left";
                if (name == "Extension gauche") return "Extension left";
                if (name == "Abduction gauche") return "Abduction left";
                if (name == "Rotation externe gauche") return "Rotation externe left";
                if (name == "Rotation interne gauche") return "Rotation interne left";

                if (name == "Elévation latérale droite") return "Lateral elevation right";
                if (name == "Elévation antérieure droite") return "Anterior elevation right";
                if (name == "Extension droite") return "Extension right";
                if (name == "Abduction droite") return "Abduction right";
                if (name == "Rotation externe droite") return "Rotation externe right";
                if (name == "Rotation interne droite") return "Rotation interne right";

                if (name == "Elévation latérale gauche (douleur)") return "Lateral elevation left (pain)";
                if (name == "Elévation antérieure gauche (douleur)") return "Anterior elevation left (pain)";
                if (name == "Extension gauche (douleur)") return "Extension left (pain)";
                if (name == "Abduction gauche (douleur)") return "Abduction left (pain)";
                if (name == "Rotation externe gauche (douleur)") return "Rotation externe left (pain)";
                if (name == "Rotation interne gauche (douleur)") return "Rotation interne left (pain)";

                if (name == "Elévation latérale droite (douleur)") return "Lateral elevation right (pain)";
                if (name == "Elévation antérieure droite (douleur)") return "Anterior elevation right (pain)";
                if (name == "Extension droite (douleur)") return "Extension right (pain)";
                if (name == "Abduction droite (douleur)") return "Abduction right (pain)";
                if (name == "Rotation externe droite (douleur)") return "Rotation externe right (pain)";
                if (name == "Rotation interne droite (douleur)") return "Rotation interne right (pain)";
            }

            // Labels not listed here come back unchanged.
            return name;
        }
    }
}
