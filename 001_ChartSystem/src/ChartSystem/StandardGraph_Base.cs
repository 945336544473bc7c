using ChartAndGraph;
using System;
using UnityEngine;

namespace ChartSystem
{
    /// <summary>
    /// Contient toutes les informations à remplir avant de mettre à jour un graph
    /// </summary>
    [Serializable]
    public class GraphDatas
    {
        // Catégories de gauche (User1, UserGroup1, Objective1, ...)
        public string[] categories;
        // Groupes (Average, Min, Max, ...)
        public string[] groups;
        // Valeurs du graph
        public float[] values;
        // Liste des sessions
        public Session[] sessions;
        // Differents suffixes, normaux et spéciaux
        public string[] suffixes, specialValues;

        /// <summary>
        /// Retourne le GraphData sous forme de string
        /// </summary>
        override
        public string ToString()
        {
            // Arrays left null are skipped, so a partly filled GraphDatas still prints.
            string log = "GraphData\n";
            if (categories != null)
                log += " - Catégories : " + String.Join("; ", categories) + "\n";
            if (groups != null)
                log += " - Groups : " + String.Join("; ", groups) + "\n";
            if (values != null)
            {
                log += " - Values : ";
                foreach(float value in values)
                {
                    log += value + "; ";
                }
                log += "\n";
            }
            if (sessions != null)
            {
                log += " - Sessions : ";
                foreach (Session session in sessions)
                {
                    log += Interface.InterfaceManager.DateToString((DateTime)session.EndDate) + "; ";
                }
                log += "\n";
            }
            if (suffixes != null)
                log += " - Suffixes : " + String.Join("; ", suffixes) + "\n";

            return log;
        }
    }

    /// <summary>
    /// Subclasses override RefreshGraph and ClearGraph. Awake calls ClearGraph before graphdatas is
    /// defaulted, so an override cannot rely on graphdatas there.
    /// </summary>
    public class StandardGraph_Base : MonoBehaviour
    {
        /// <summary>
        /// Chart à actualiser
        /// </summary>
        public AnyChart Chart;
        /// <summary>
        /// Informations à afficher sur le graph
        /// </summary>
        public GraphDatas graphdatas;
        [HideInInspector]
        public bool isInFullScreen;
        /// <summary>
        /// Ajoute le matériau de couleur de ligne au composant, en boucle
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public Material GetLineMaterial(int index)
        {
            // With no materials set, this falls back to GraphSystemManager. Otherwise the index
            // wraps: index 5 with 3 materials gives material 2.
            if (lineMaterials == null || lineMaterials.Length == 0)
                return GraphSystemManager.GetLineMaterial(index);

            return lineMaterials[index % lineMaterials.Length];
        }
        public Material[] lineMaterials;
        /// <summary>
        /// Ajoute le matériau de couleur de remplissage au composant (si référencé), en boucle
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public Material GetFillMaterial(int index)
        {
            if (fillMaterials == null || fillMaterials.Length == 0)
                return GraphSystemManager.GetFillMaterial(index);

            return fillMaterials[index % fillMaterials.Length];
        }
        public Material[] fillMaterials;
        /// <summary>
        /// Ajoute le matériau de couleur de point au composant, en boucle
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public Material GetPointMaterial(int index)
        {
            if (pointMaterials == null || pointMaterials.Length == 0)
                return GraphSystemManager.GetPointMaterial(index);

            return pointMaterials[index % pointMaterials.Length];
        }
        public Material[] pointMaterials;

        protected double _minValue, _maxValue;

        /// <summary>
        /// Export les informations affichées par le graph dans un format csv.
        /// </summary>
        virtual
        public void ExportCSV()
        {
            // The name is built from the patient's last and first names and the current date.
            // Slashes, backslashes and colons become '-' because they cannot appear in file names.
            var file_name = "Report_" + Interface.InterfaceManager.GetGPManager().CurrentPatient.UserInformations.LastName + "_" + Interface.InterfaceManager.GetGPManager().CurrentPatient.UserInformations.FirstName + "_" + Interface.InterfaceManager.DateToString(DateTime.Now).Replace('/', '-').Replace('\\', '-').Replace(':', '-') + ".csv";
            var filePath = SFB.StandaloneFileBrowser.SaveFilePanel("Sauvegarder le rapport", null, file_name, new[] { new SFB.ExtensionFilter("CSV", "csv") });
            // A cancelled dialog gives an empty path: nothing is written.
            if (string.IsNullOrEmpty(filePath))
                return;

            Debug.Log("Base - ExportCSV : " + graphdatas.ToString());

            // values is flat and group-major, so it must hold categories.Length * groups.Length
            // entries.
            string[] listCategorieABC = new string[graphdatas.categories.Length];
            string[] listCategorie123 = new string[graphdatas.groups.Length];
            float[,] data = new float[listCategorieABC.Length, listCategorie123.Length];

            for (int a = 0; a < listCategorieABC.Length; a++)
            {
                listCategorieABC[a] = graphdatas.categories[a];
            }

            for (int b = 0; b < listCategorie123.Length; b++)
            {
                listCategorie123[b] = graphdatas.groups[b];
            }

            for (int b = 0; b < listCategorie123.Length; b++)
            {
                for (int a = 0; a < listCategorieABC.Length; a++)
                {
                    // Same layout as GetIndexFrom2D(a, b, categories.Length). With 3 categories,
                    // category 1 of group 1 is values[4].
                    data[a, b] = graphdatas.values[b * graphdatas.categories.Length + a];
                }
            }

            // Needs a CSVCreator in the scene. The coroutine runs on this component, so it stops
            // if this object is disabled or destroyed.
            StartCoroutine(FindObjectOfType<CSVCreator>().CreateCSV(filePath, listCategorieABC, listCategorie123, data, true));
        }

        /// <summary>
        /// Définit les valeurs appliquées au chart en fonction des informations dans graphData
        /// </summary>
        virtual
        public void RefreshGraph() { }

        /// <summary>
        /// Supprime les valeurs affichées sur le chart
        /// </summary>
        virtual
        public void ClearGraph() { }

        /// <summary>
        /// Retourne la liste des noms des graphiques afin d'afficher la légende en conséquence
        /// </summary>
        virtual
        public string[] GetLegendElements()
        {
            return graphdatas.categories;
        }

        /// <summary>
        /// Permet de réinitialiser le graphique à son état de base
        /// </summary>
        public void Awake()
        {
            this.ClearGraph();

            // Empty arrays let refresh and export loops run zero times when no data was assigned.
            // sessions and suffixes stay null.
            if (this.graphdatas == null)
            {
                this.graphdatas = new GraphDatas();
                this.graphdatas.categories = new string[0];
                this.graphdatas.groups = new string[0];
                this.graphdatas.values = new float[0];
            }
        }

        public void Start()
        {
        }
        /// <summary>
        /// Row-major index: x = 1, y = 2, length_x = 3 gives 7.
        /// </summary>
        protected int GetIndexFrom2D(int x, int y, int length_x)
        {
            return (y * length_x) + x;
        }
        public UnityEngine.UI.AspectRatioFitter aspectRatioFitter;
    }
}
