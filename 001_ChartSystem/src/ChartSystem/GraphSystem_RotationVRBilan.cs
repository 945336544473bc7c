/*
 * Charts a rotation assessment read from one text parameter of the first session. CreateGraph
 * finds the parameter whose French name is "content" and parses it into RotationBilan, whose
 * per-column lists hold one entry per non-blank row. Each row becomes a group labelled by its
 * number and direction, and each selected parameter becomes a category whose value is that row's
 * figure signed by the direction. Every graph then gets the same data, and the builder for the
 * chart type runs. GetParameters stores the parameter type and offers only one of the fixation or
 * vection duration entries.
 */
using Base;
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Linq;

namespace ChartSystem {
    public class GraphSystem_RotationVRBilan : GraphSystemBase {
        /// <summary>
        /// Only sessions[0] is parsed, so other sessions reach the builders but contribute no
        /// values.
        /// </summary>
        public override void CreateGraph(List<Session> sessions, List<string> selectedCustomParameters, List<string> realsParameters, AModule.GraphType graphType, List<stringLocalized> localizedStrings) {
            // Session and AParameter not null
            if (sessions.Count > 0) {
                // A session without a "content" parameter makes Find return null, and the next
                // line throws.
                AParameter content = sessions[0].OutputValues.SessionParametersManager.ParameterManager.Parameters.Values.ToList().Find(x => x.Name["French"] == "content");
                // Parsing yields a single count, so the group count below equals the number of
                // non-blank rows. Four rows give four groups, and zero rows give an empty chart
                // with category names only.
                RotationBilan bilan = new RotationBilan(content.Content.ToString());

                // (NUMBER OF ROWS -> NUMBER OF SESSIONS / NUMBER OF COLUMNS -> NUMBER OF ANGLES)
                float maxNbRotationsForAngle = bilan.SessionRotationsCount.Count > 0 ? Mathf.Max(bilan.SessionRotationsCount.ToArray()) : 0;

                // Create categories array
                string[] categoriesName = new string[selectedCustomParameters.Count];

                // Create groups angle array
                string[] groupsName = new string[(int)maxNbRotationsForAngle];

                // Fill values array
                float[] allValues = new float[categoriesName.Length * groupsName.Length];

                // Create Service array
                string[] allServiceNames = new string[categoriesName.Length];

                for (int i = 0; i < categoriesName.Length; ++i) {
                    // The switch below matches on these localized labels, so a category gets a
                    // value only when its label equals one of the French or English case texts.
                    categoriesName[i] = LocalizeParameter(selectedCustomParameters[i], localizedStrings);
                }

                // Session as names parameter
                for (int i = 0; i < groupsName.Length; ++i) {
                    // A stored direction of 0 gets the translated "Horaire" in the label, and any
                    // other value gets "Anti-horaire".
                    groupsName[i] = "Rotation " + (i + 1) + " (" + (bilan.SensDeRotation[i] == 0 ? I2.Loc.LocalizationManager.GetTranslation("Horaire") : I2.Loc.LocalizationManager.GetTranslation("Anti-horaire")) + ")";
                }

                for (int i = 0; i < groupsName.Length; ++i) {
                    for (int j = 0; j < categoriesName.Length; ++j) {
                        float value = 0;
                        // Stored direction 0 yields +1 and 1 yields -1.
                        float sens = -(bilan.SensDeRotation[i] * 2 - 1);

                        // A label matching no case leaves value at 0, so that cell is plotted as
                        // 0.
                        switch (categoriesName[j]) {
                            case "Vitesse moyenne":
                            case "Average speed":
                                // Parse adds one entry per non-blank row to every list, so these
                                // guards pass for each group index.
                                if (bilan.VitessesMoyennes.Count > i) {
                                    value = bilan.VitessesMoyennes[i];
                                }

                                break;

                            case "Nombre de tours":
                            case "Rotation number":
                                if (bilan.NombreDeTours.Count > i) {
                                    value = bilan.NombreDeTours[i];
                                }

                                break;

                            case "Sens de rotation":
                            case "Rotation direction":
                                if (bilan.SensDeRotation.Count > i) {
                                    // For the direction category the cell is the sign itself, +1
                                    // or -1.
                                    value = sens;
                                }

                                break;

                            case "Accélération maximum":
                            case "Maximum acceleration":
                                // This category is filled from the AccelerationMinimum list, which
                                // Parse loads from column 6.
                                if (bilan.AccelerationMinimum.Count > i) {
                                    value = bilan.AccelerationMinimum[i];
                                }

                                break;

                            case "Temps de fixation":
                            case "Fixation duration":
                                // Fixation and vection durations are both parsed from column 2 of
                                // the row, so both categories show the same figure.
                                if (bilan.TempsDeFixation.Count > i) {
                                    value = bilan.TempsDeFixation[i];
                                }

                                break;

                            case "Temps de vection":
                            case "Vection duration":
                                if (bilan.TempsDeVection.Count > i) {
                                    value = bilan.TempsDeVection[i];
                                }

                                break;

                            case "Vitesse de phase lente":
                            case "Low-phase speed":
                                if (bilan.VPL.Count > i) {
                                    value = bilan.VPL[i];
                                }

                                break;

                            case "Fréquence nystagmus":
                            case "Nystagmus frequency":
                                if (bilan.FreqNyst.Count > i) {
                                    value = bilan.FreqNyst[i];
                                }

                                break;
                        }

                        // Stores the magnitude times the direction sign, with the category as
                        // first index and the category count as stride. A value of -2.5 becomes
                        // 2.5 on a direction-0 row and -2.5 on a direction-1 row.
                        allValues[GetIndexFrom2D(j, i, categoriesName.Length)] = Mathf.Abs(value) * sens;
                    }
                }

                // Apply debug variables on graphs
                foreach (var graph in this.graph) {
                    // Every graph gets data built from the same arrays. Chart types other than the
                    // four below get data but no builder call.
                    graph.graphdatas = new GraphDatas {
                        categories = categoriesName,
                        groups = groupsName,
                        values = allValues,
                        sessions = sessions.ToArray()
                    };
                }

                if (graphType == AModule.GraphType.HISTOGRAM) {
                    CreateHistogramGraph(sessions);
                }

                if (graphType == AModule.GraphType.LINECHART) {
                    CreateLinesGraph(sessions);
                }

                if (graphType == AModule.GraphType.RADAR) {
                    CreateRadarGraph(sessions);
                }

                if (graphType == AModule.GraphType.VVSCHART) {
                    CreateVVSGraph(sessions);
                }
            }
        }

        // Sélection des paramètres à afficher
        public override List<stringLocalized> GetParameters(List<Session> selectedSessions = null, ParameterType selectedParameterType = ParameterType.FINALS) {
            // Stored before any early return, so the chosen type is kept even when an empty list
            // comes back.
            parameterType = selectedParameterType;
            Debug.Log("Get Parameters");
            bool isVection = false;
            if (selectedSessions != null && selectedSessions.Count > 0) {
                // A selection counts as vection when any parameter of its first session has
                // content that, cast to string, contains "F". A non-string content makes the cast
                // throw, and null or empty selections leave the flag false.
                isVection = selectedSessions[0].OutputValues.SessionParametersManager.ParameterManager.Parameters.Values.ToList().Find(x => ((string)x.Content).Contains("F")) != null;
            }
            if (useCustomParameters) {
                List<stringLocalized> strings = new List<stringLocalized>();
                foreach (var g in customParameters) {
                    // This pair of checks leaves out "Temps de vection" when an "F" was found and
                    // "Temps de fixation" otherwise.
                    if (isVection && g.parameterName == "Temps de vection") continue;
                    if (!isVection && g.parameterName == "Temps de fixation") continue;
                    stringLocalized loc = new stringLocalized();
                    loc.key = g.parameterName;
                    loc.localized.Add("French", g.localization.French);
                    loc.localized.Add("English", g.localization.English);
                    strings.Add(loc);
                }

                Debug.Log("Return custom parameters");
                return SortList(strings);
            }
            else if (selectedSessions == null) {
                // Without custom parameters, null and empty selections get an empty list, and any
                // other selection gets the parameters its sessions share.
                Debug.Log("Null session selected");
                return new List<stringLocalized>();
            }
            else if (selectedSessions.Count == 0) {
                Debug.Log("No session selected");
                return new List<stringLocalized>();
            }

            return GetCommonsParameters(selectedSessions);
        }

        /// <summary>
        /// Holds one parsed rotation table as parallel lists, each with one entry per non-blank
        /// row, plus a single row count for each parse.
        /// </summary>
        private class RotationBilan {
            public bool RotationFixationType;
            public List<float> VitessesMoyennes = new List<float>();
            public List<float> NombreDeTours = new List<float>();
            public List<float> SensDeRotation = new List<float>();
            public List<float> AccelerationMinimum = new List<float>();
            public List<float> TempsDeFixation = new List<float>();
            public List<float> TempsDeVection = new List<float>();
            public List<float> VPL = new List<float>();
            public List<float> FreqNyst = new List<float>();
            public List<float> SessionRotationsCount = new List<float>();

            public RotationBilan(string content) {
                Parse(content);
            }

            public void Parse(string content) {
                // Removes every space and turns literal backslash-n pairs into real line breaks,
                // so "3 | Horaire" and "3|Horaire" parse alike.
                content = content.Replace(" ", string.Empty).Replace("\\n", "\n");
                // The header ends at the first line break. Text without one makes IndexOf return
                // -1, and Substring throws.
                string header = content.Substring(0, content.IndexOf('\n'));
                string[] headerContent = header.Split('|');
                // The kept body starts with that line break.
                content = content.Substring(content.IndexOf('\n'));
                if (content.StartsWith("\n")) {
                    content.Substring(1);
                }
                List<List<string>> lignes = new List<List<string>>();
                // Because the body begins with a line break, the first piece is empty and is
                // dropped by the blank-row test below.
                string[] tmp = content.Split('\n');
                foreach (string s in tmp) {
                    List<string> ligneContenu = new List<string>();
                    string[] elements = s.Split('|');
                    foreach (string e in elements) {
                        ligneContenu.Add(e);
                    }

                    lignes.Add(ligneContenu);
                }

                bool fixation = headerContent[1] == "0";

                int cursor = 0;
                foreach (List<string> ligne in lignes) {
                    // A row is skipped only when all its fields are empty. "" joins to "", while
                    // "|" joins to "|" and is parsed as a row of zeros with direction 1.
                    if (string.Join("|", ligne.ToArray()) != string.Empty) {
                        try {
                            // Column 1 gives the direction: "Horaire" is 0 and any other text is
                            // 1. A missing column falls to 0 through the catch.
                            SensDeRotation.Add(ligne[1] == "Horaire" ? 0 : 1);
                        } catch (Exception) {
                            SensDeRotation.Add(0);
                        }
                        try {
                            // Each column falls back to 0 when it is missing or not a number,
                            // which keeps every list the same length. float.Parse follows the
                            // current culture's decimal separator. Example row
                            // "3|Horaire|12|45|2|1|8": 3 turns, direction 0, 12 for both
                            // durations, speed 45, VPL 2, frequency 1, column-6 value 8.
                            NombreDeTours.Add(float.Parse(ligne[0]));
                        } catch (Exception) {
                            NombreDeTours.Add(0);
                        }
                        try {
                            TempsDeFixation.Add(float.Parse(ligne[2]));
                        } catch (Exception) {
                            TempsDeFixation.Add(0);
                        }
                        try {
                            TempsDeVection.Add(float.Parse(ligne[2]));
                        } catch (Exception) {
                            TempsDeVection.Add(0);
                        }
                        try {
                            VitessesMoyennes.Add(float.Parse(ligne[3]));
                        } catch (Exception) {
                            VitessesMoyennes.Add(0);
                        }
                        try {
                            VPL.Add(float.Parse(ligne[4]));
                        } catch (Exception) {
                            VPL.Add(0);
                        }
                        try {
                            FreqNyst.Add(float.Parse(ligne[5]));
                        } catch (Exception) {
                            FreqNyst.Add(0);
                        }
                        try {
                            AccelerationMinimum.Add(float.Parse(ligne[6]));
                        } catch (Exception) {
                            AccelerationMinimum.Add(0);
                        }
                        cursor += 1;
                    }
                }

                // Appended once per parse, so the list holds a single value: the number of
                // non-blank rows.
                SessionRotationsCount.Add(cursor);
            }
        }
    }
}
