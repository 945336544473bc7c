/*
 * Holds a fixed, static tree of session types, categories, pathologies, works and body regions,
 * and converts between nodes of that tree and dot-joined path codes such as
 * "Rééducation.Neurologie.Moteur". Each node's constructor links its children back to it, so the
 * static array is built bottom-up and any node can later walk up to its root. Static name lookups
 * descend from sessionTypes one level per name, GetElementsByHashCode splits a code back into
 * nodes, and the GetPathologieHashCode overloads build a code from names or from nodes.
 * IsModuleValid compares a module's codes with the current code by string prefix; when a module
 * has no codes, it derives them from the module's family and usage and caches them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class ModulePathologies
{
	/// <summary>
	/// Shared base for every tree level: the name serves as a localization term key and as one
	/// segment of a path code.
	/// </summary>
	public class HierarchyElement
	{
		public string name;
		public Sprite icon;

		/// <summary>
		/// Returns the localized text when the name is a known term; otherwise it logs the miss and
		/// falls back to the raw name, so untranslated nodes still display.
		/// </summary>
		public string GetName()
		{
			if (I2.Loc.LocalizationManager.GetTermsList().Contains(name))
			{
				return I2.Loc.LocalizationManager.GetTermTranslation(name);
			}
			Debug.Log("Not translated term : " + name);
			return name;
		}
	}

	public class SessionType : HierarchyElement
	{
		public enum SessionTypes
		{
			All,
			Assessment,
			Rehabilitation
		}

		public Category[] categories;

		/// <summary>
		/// Links each category back to this session type. A category built outside this constructor
		/// keeps a null sessionType, which the node-based GetPathologieHashCode overloads
		/// dereference.
		/// </summary>
		public SessionType(string name, Category[] categories)
		{
			this.name = name;
			this.categories = categories;

			foreach (Category cat in categories)
			{
				cat.sessionType = this;
			}
		}

		public Category[] GetCategories()
		{
			return categories;
		}

		/// <summary>
		/// Lookups at every level compare names exactly and return the first match, or null when
		/// nothing matches; the index variants return -1 instead. Names only need to be unique
		/// among siblings, because each search is scoped to one parent. This lets "Membre
		/// supérieur" appear as a pathology, a work and a body region.
		/// </summary>
		public Category GetCategory(string name)
		{
			return categories.ToList().Find(x => x.name == name);
		}

		public string[] GetCategoriesNames()
		{
			return categories.ToList().Select(x => x.name).ToArray();
		}


		public int GetCategoryIndex(string name)
		{
			return categories.ToList().FindIndex(x => x.name == name);
		}

		public class Category : HierarchyElement
		{
			public Pathology[] pathologies;
			public SessionType sessionType;

			/// <summary>
			/// Uses the same back-linking as the level above: each pathology gets this category.
			/// Children must therefore be constructed first and passed in.
			/// </summary>
			public Category(string name, Pathology[] pathologies)
			{
				this.name = name;
				this.pathologies = pathologies;

				foreach (Pathology pathology in pathologies)
				{
					pathology.category = this;
				}
			}

			public Pathology[] GetPathologies()
			{
				return pathologies;
			}

			public Pathology GetPathology(string name)
			{
				return pathologies.ToList().Find(x => x.name == name);
			}


			public string[] GetPathologiesNames()
			{
				return pathologies.ToList().Select(x => x.name).ToArray();
			}

			public int GetPathologyIndex(string name)
			{
				return pathologies.ToList().FindIndex(x => x.name == name);
			}

			public class Pathology : HierarchyElement
			{
				public Work[] works;
				public Category category;

				public Pathology(string name, Work[] works)
				{
					this.name = name;
					this.works = works;

					foreach (Work work in works)
					{
						work.pathology = this;
					}
				}

				public Work[] GetWorks()
				{
					return works;
				}

				public Work GetWork(string name)
				{
					return works.ToList().Find(x => x.name == name);
				}

				public string[] GetWorksNames()
				{
					return works.ToList().Select(x => x.name).ToArray();
				}

				public int GetWorkIndex(string name)
				{
					return works.ToList().FindIndex(x => x.name == name);
				}

				public class Work : HierarchyElement
				{
					public BodyRegion[] bodyRegions;
					public Pathology pathology;

					public Work(string name, BodyRegion[] bodyRegions)
					{
						this.name = name;
						this.bodyRegions = bodyRegions;
						foreach (BodyRegion BR in bodyRegions)
						{
							BR.work = this;
						}
					}

					public BodyRegion[] GetBodyRegions()
					{
						return bodyRegions;
					}

					public BodyRegion GetBodyRegion(string name)
					{
						return bodyRegions.ToList().Find(x => x.name == name);
					}

					public string[] GetBodyRegionsNames()
					{
						return bodyRegions.ToList().Select(x => x.name).ToArray();
					}

					public int GetBodyRegionIndex(string name)
					{
						return bodyRegions.ToList().FindIndex(x => x.name == name);
					}
					/// <summary>
					/// Leaf level with no children; its work field stays null until a Work
					/// constructor receives it.
					/// </summary>
					public class BodyRegion : HierarchyElement
					{
						public Work work;
						public BodyRegion(string name)
						{
							this.name = name;

						}
					}
				}
			}
		}
	}

	/// <summary>
	/// The whole tree, built once by static initialization. Empty child arrays simply end a branch,
	/// so paths differ in depth: "Bilan.Equilibre" has no pathologies, while
	/// "Rééducation.Neurologie.Moteur.Hémiplégie.Membre inférieur" reaches all five levels. Path
	/// codes and the literals in IsModuleValid_Old must match these names. None of the names
	/// contains '.', and the split-based decoding relies on that.
	/// </summary>
	public static SessionType[] sessionTypes = 
		new SessionType[]
	{
		new SessionType("Bilan", new SessionType.Category[] {
			new SessionType.Category("Neurologie", new SessionType.Category.Pathology[] {
			}),
			new SessionType.Category("Fonctionnel", new SessionType.Category.Pathology[] {
				new SessionType.Category.Pathology("Membre supérieur", new SessionType.Category.Pathology.Work[]{
				}),
				new SessionType.Category.Pathology("Tête et tronc", new SessionType.Category.Pathology.Work[]{
				})
			}),
			new SessionType.Category("Equilibre", new SessionType.Category.Pathology[]{}),
			new SessionType.Category("Mal des transports", new SessionType.Category.Pathology[]{})
		}),
		new SessionType("Rééducation", new SessionType.Category[] {
			new SessionType.Category("Neurologie", new SessionType.Category.Pathology[]{
				new SessionType.Category.Pathology("Moteur", new SessionType.Category.Pathology.Work[]{
					new SessionType.Category.Pathology.Work("Hémiplégie", new SessionType.Category.Pathology.Work.BodyRegion[]{
							new SessionType.Category.Pathology.Work.BodyRegion("Membre supérieur"),
							new SessionType.Category.Pathology.Work.BodyRegion("Membre inférieur"),
							new SessionType.Category.Pathology.Work.BodyRegion("Tête et tronc")
						}),
					new SessionType.Category.Pathology.Work("Syndrome Cérébelleux - Parkinson - MS-Others", new SessionType.Category.Pathology.Work.BodyRegion[]{
							new SessionType.Category.Pathology.Work.BodyRegion("Membre supérieur"),
							new SessionType.Category.Pathology.Work.BodyRegion("Membre inférieur"),
						}),
					new SessionType.Category.Pathology.Work("Paraplégie - Tétraplégie", new SessionType.Category.Pathology.Work.BodyRegion[]{
						})
				}),
				new SessionType.Category.Pathology("Cognitif", new SessionType.Category.Pathology.Work[]{
					new SessionType.Category.Pathology.Work("Héminégligence", new SessionType.Category.Pathology.Work.BodyRegion[]{}),
					new SessionType.Category.Pathology.Work("Dysexécutif - Dyspraxie", new SessionType.Category.Pathology.Work.BodyRegion[]{})
				})
			}),
			new SessionType.Category("Fonctionnel", new SessionType.Category.Pathology[]{
				new SessionType.Category.Pathology("Membre supérieur", new SessionType.Category.Pathology.Work[]{
				}),
				new SessionType.Category.Pathology("Membre inférieur", new SessionType.Category.Pathology.Work[]{
				}),
				new SessionType.Category.Pathology("Tête et tronc", new SessionType.Category.Pathology.Work[]{
				}),
				new SessionType.Category.Pathology("Amputés Algo", new SessionType.Category.Pathology.Work[]{
					new SessionType.Category.Pathology.Work("Membre supérieur", new SessionType.Category.Pathology.Work.BodyRegion[]{}),
					new SessionType.Category.Pathology.Work("Membre inférieur", new SessionType.Category.Pathology.Work.BodyRegion[]{})
				})

			}),

			new SessionType.Category("Equilibre", new SessionType.Category.Pathology[]{
				new SessionType.Category.Pathology("Vertiges Vestibulaires", new SessionType.Category.Pathology.Work[]{
				}),
				new SessionType.Category.Pathology("Equilibre Général", new SessionType.Category.Pathology.Work[]{
				})
			}),

			new SessionType.Category("Mal des transports", new SessionType.Category.Pathology[]{}),

			new SessionType.Category("Phobies", new SessionType.Category.Pathology[]{})

		}),
	};

	public static SessionType[] GetSessionTypes()
	{
		return sessionTypes;
	}

	public static SessionType GetSessionType(string name)
	{
		return sessionTypes.ToList().Find(x => x.name == name);
	}

	public static string[] GetSessionTypesNames()
	{
		return sessionTypes.ToList().Select(x => x.name).ToArray();
	}

	/// <summary>
	/// These chained helpers need every given name to exist at its level. An unknown name makes a
	/// lookup return null, and the next call in the chain then throws a NullReferenceException.
	/// </summary>
	public static string[] GetCategoriesNames(string sessionType)
	{
		return GetSessionType(sessionType).GetCategoriesNames();
	}

	public static string[] GetPathologiesNames(string sessionType, string categoryName)
	{
		return GetSessionType(sessionType).GetCategory(categoryName).GetPathologiesNames();
	}

	public static string[] GetWorksNames(string sessionType, string categoryName, string pathologyName)
	{
		return GetSessionType(sessionType).GetCategory(categoryName).GetPathology(pathologyName).GetWorksNames();
	}

	public static string[] GetBodyRegionNames(string sessionType,string categoryName, string pathologyName, string workName)
	{
		return GetSessionType(sessionType).GetCategory(categoryName).GetPathology(pathologyName).GetWork(workName).GetBodyRegionsNames();
	}

	/// <summary>
	/// Joins the parts with '.' and stops at the first part equal to string.Empty, ignoring every
	/// later part. For example, ("Rééducation", "Neurologie", "", "Hémiplégie", "x") gives
	/// "Rééducation.Neurologie". A null part does not equal string.Empty, so it is concatenated as
	/// empty text. Names are not checked against the tree.
	/// </summary>
	public static string GetPathologieHashCode(string sessionType, string categoryName, string pathologyName, string workName, string bodyRegionName)
	{
		if (sessionType == string.Empty)
		{
			return string.Empty;
		}
		if (categoryName == string.Empty)
		{
			return sessionType;
		}
		if (pathologyName == string.Empty)
		{
			return sessionType + "." + categoryName;
		}
		if (workName == string.Empty)
		{
			return sessionType + "." + categoryName + "." + pathologyName;
		}
		if (bodyRegionName == string.Empty)
		{
			return sessionType + "." + categoryName + "." + pathologyName + "." + workName;
		}

		return sessionType + "." + categoryName + "." + pathologyName + "." + workName + "." + bodyRegionName;
	}

	public static int GetSessionTypeIndex(string name)
	{
		return sessionTypes.ToList().FindIndex(x => x.name == name);
	}

	/// <summary>
	/// Reverses a path code. Each level is resolved only if the previous one was and its segment
	/// names a child there, so outputs fill from the root down and stay null from the first failing
	/// level. "Bilan.Phobies" yields Bilan with a null category, since Bilan has no Phobies
	/// category. An empty code splits into one empty segment and leaves all five outputs null.
	/// </summary>
	internal static void GetElementsByHashCode(string hashCode, out SessionType sessionType, out SessionType.Category category, out SessionType.Category.Pathology pathology, out SessionType.Category.Pathology.Work work, out SessionType.Category.Pathology.Work.BodyRegion bodyRegion)
	{
		List<string> hashCodeParts = hashCode.Split('.').ToList();

		// Out parameters must be assigned on every path; null marks each level that does not
		// resolve.
		sessionType = null;
		category = null;
		pathology = null;
		work = null;
		bodyRegion = null;

		if (hashCodeParts.Count >= 1 && GetSessionTypesNames().Contains(hashCodeParts[0]))
		{
			sessionType = GetSessionType(hashCodeParts[0]);
			if (hashCodeParts.Count >= 2 && sessionType != null && sessionType.GetCategoriesNames().Contains(hashCodeParts[1]))
			{
				category = sessionType.GetCategory(hashCodeParts[1]);
				if (hashCodeParts.Count >= 3 && category != null && category.GetPathologiesNames().Contains(hashCodeParts[2]))
				{
					pathology = category.GetPathology(hashCodeParts[2]);
					if (hashCodeParts.Count >= 4 && pathology != null && pathology.GetWorksNames().Contains(hashCodeParts[3]))
					{
						work = pathology.GetWork(hashCodeParts[3]);
						if (hashCodeParts.Count >= 5 && work != null && work.GetBodyRegionsNames().Contains(hashCodeParts[4]))
						{
							bodyRegion = work.GetBodyRegion(hashCodeParts[4]);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Walks up the back-links to rebuild the full five-part code. The node must come from a linked
	/// tree such as sessionTypes, because every parent reference on the way is dereferenced.
	/// </summary>
	public static string GetPathologieHashCode(SessionType.Category.Pathology.Work.BodyRegion bodyRegion)
	{
		if (bodyRegion == null)
			return string.Empty;
		return bodyRegion.work.pathology.category.sessionType.name + "."
			+ bodyRegion.work.pathology.category.name + "."
			+ bodyRegion.work.pathology.name + "."
			+ bodyRegion.work.name + "."
			+ bodyRegion.name;
	}

	public static string GetPathologieHashCode(SessionType.Category.Pathology.Work work)
	{
		if (work == null)
			return string.Empty;
		return work.pathology.category.sessionType.name + "."
			+ work.pathology.category.name + "."
			+ work.pathology.name + "."
			+ work.name;
	}

	public static string GetPathologieHashCode(SessionType.Category.Pathology pathology)
	{
		if (pathology == null)
			return string.Empty;
		return pathology.category.sessionType.name + "."
			+ pathology.category.name + "."
			+ pathology.name;
	}

	public static string GetPathologieHashCode(SessionType.Category category)
	{
		if (category == null)
			return string.Empty;
		return category.sessionType.name + "."
			+ category.name;
	}

	public static string GetPathologieHashCode(SessionType sessionType)
	{
		if (sessionType == null)
			return string.Empty;
		return sessionType.name;
	}
	
	/// <summary>
	/// Uses only the deepest non-null node and ignores the others, so a body region wins even when
	/// a different session type is passed. If all five are null, the result is an empty code.
	/// </summary>
	public static string GetPathologieHashCode(SessionType sessionType, SessionType.Category category, SessionType.Category.Pathology pathology, SessionType.Category.Pathology.Work work, SessionType.Category.Pathology.Work.BodyRegion bodyRegion)
	{
		if (bodyRegion != null)
			return GetPathologieHashCode(bodyRegion);

		if (work != null)
			return GetPathologieHashCode(work);

		if (pathology != null)
			return GetPathologieHashCode(pathology);

		if (category != null)
			return GetPathologieHashCode(category);

		if (sessionType != null)
			return GetPathologieHashCode(sessionType);

		return string.Empty;
	}



	/// <summary>
	/// A module matches when the current code is empty, or when one of its codes and the current
	/// code is a prefix of the other. For example, module code "Rééducation.Neurologie" matches
	/// "Rééducation" (a broader selection) and "Rééducation.Neurologie.Moteur" (a narrower one),
	/// but not "Bilan.Neurologie". The test is a plain character prefix, not a per-segment
	/// comparison.
	/// </summary>
	public static bool IsModuleValid(AModule module, string currentPathologyHashCode)
	{
		if (module == null)
			return false;
		if (currentPathologyHashCode == string.Empty)
			return true;

		// A module with no codes gets them derived from its family and usage. That path also
		// stores the codes on the module, so later calls take the loop below instead.
		if (module.PathologyHashCodeList == null || module.PathologyHashCodeList.Count == 0)
		{
			return IsModuleValid_Old(module, currentPathologyHashCode);
		}
		else
		{
			foreach (string ch in module.PathologyHashCodeList)
			{
				if (ch.StartsWith(currentPathologyHashCode) || currentPathologyHashCode.StartsWith(ch))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Builds one code per session usage and family flag, from the names of the tree; for example a
	/// NEURO_BALANCE module with usage BOTH gets four codes: Bilan.Neurologie, Bilan.Equilibre,
	/// Rééducation.Neurologie, Rééducation.Equilibre.
	/// </summary>
	public static bool IsModuleValid_Old(AModule module, string currentPathologyHashCode)
	{
		// Unlike IsModuleValid, this method gives an empty current code no special handling.
		// StartsWith(string.Empty) is true, though, so an empty code still matches whenever at
		// least one code was built.
		List<string> moduleHashCode = new List<string>();

		// The four flags overlap: a combined family sets several at once, and each set flag adds
		// one category code for each enabled session type.
		bool neuroFamily = module.Family == AModule.ModuleFamily.NEURO || module.Family == AModule.ModuleFamily.NEURO_BALANCE || module.Family == AModule.ModuleFamily.NEURO_BALANCE_FUNCTIONAL || module.Family == AModule.ModuleFamily.NEURO_FUNCTIONAL;
		bool balanceFamily = module.Family == AModule.ModuleFamily.BALANCE || module.Family == AModule.ModuleFamily.BALANCE_FUNCTIONAL || module.Family == AModule.ModuleFamily.NEURO_BALANCE || module.Family == AModule.ModuleFamily.NEURO_BALANCE_FUNCTIONAL;
		bool functionalFamily = module.Family == AModule.ModuleFamily.FUNCTIONAL || module.Family == AModule.ModuleFamily.BALANCE_FUNCTIONAL || module.Family == AModule.ModuleFamily.NEURO_BALANCE_FUNCTIONAL || module.Family == AModule.ModuleFamily.NEURO_FUNCTIONAL;
		bool motionSicknessFamily = module.Family == AModule.ModuleFamily.MOTIONSICKNESS;

		if (module.Usage == AModule.ModuleUsage.RESULTS || module.Usage == AModule.ModuleUsage.BOTH)
		{
			string baseHashCode = "Bilan";
			if (neuroFamily)
				moduleHashCode.Add(baseHashCode + ".Neurologie");
			if (balanceFamily)
				moduleHashCode.Add(baseHashCode + ".Equilibre");
			if (functionalFamily)
				moduleHashCode.Add(baseHashCode + ".Fonctionnel");
			if (motionSicknessFamily)
				moduleHashCode.Add(baseHashCode + ".Mal des transports");
			// A family outside every flag gets the bare session type code. By prefix matching,
			// that code accepts every selection under the session type.
			if (!neuroFamily && !balanceFamily && !functionalFamily && !motionSicknessFamily)
				moduleHashCode.Add(baseHashCode);
		}

		// This block is independent of the one above, so BOTH runs both and collects codes for the
		// two session types. A usage that matches neither block leaves the list empty. The empty
		// list is then stored, and the next IsModuleValid call derives it again.
		if (module.Usage == AModule.ModuleUsage.REEDUCATION || module.Usage == AModule.ModuleUsage.BOTH)
		{
			string baseHashCode = "Rééducation";
			if (neuroFamily)
				moduleHashCode.Add(baseHashCode + ".Neurologie");
			if (balanceFamily)
				moduleHashCode.Add(baseHashCode + ".Equilibre");
			if (functionalFamily)
				moduleHashCode.Add(baseHashCode + ".Fonctionnel");
			if (motionSicknessFamily)
				moduleHashCode.Add(baseHashCode + ".Mal des transports");
			if (!neuroFamily && !balanceFamily && !functionalFamily && !motionSicknessFamily)
				moduleHashCode.Add(baseHashCode);
		}

		Debug.Log("<color=#ff0000>" + Interface.InterfaceManager.GetModuleName(module) + " : {" + string.Join(";", moduleHashCode.ToArray()) + "}</color>");

		module.PathologyHashCodeList = moduleHashCode;

		
		foreach (string ch in moduleHashCode)
		{
			if (ch.StartsWith(currentPathologyHashCode) || currentPathologyHashCode.StartsWith(ch))
			{
				return true;
			}
		}
		
		return false;
	}
}
