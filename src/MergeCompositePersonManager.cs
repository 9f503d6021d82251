using System;
using System.Collections.Generic;
using System.Xml;
using FTM.Research;
using RecordLinkingFramework;
using SharedUtility;

namespace FTM.Research
{
	public class MergeCompositePersonManager : PersonManager, RecordLinkingComponent, IDisposable
	{
		Dictionary<int, PersonManager> managerTable = new Dictionary<int, PersonManager> ();
		List<PersonManager> managerList = new List<PersonManager> ();
		PersonManager defaultManager;
		int _ftmPersonManagerIdx = -1;

		public MergeCompositePersonManager (XmlElement configElement, ComponentManager componentManager)
		{
			XmlNodeList list = configElement.SelectNodes("./personManager");

			Monitor.Event(MonitorEvent.PersonManager, ReportingLevel.Debug, new object[] {"CompositePersonManager, with " + list.Count + " person managers"});

			foreach (XmlElement element in list)
			{
				var component = (PersonManager)RecordLinkingFramework.ComponentManager.LoadComponent(element, componentManager);

				managerList.Add(component);

				if (component.GetType().Equals(typeof(MergeFTMPersonManager)))
					_ftmPersonManagerIdx = managerList.Count - 1;

				string[] dbs = XmlUtil.GetAttributeValue(element, "dbs", "").Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries);
				foreach (var db in dbs)
				{
					var dbId = int.Parse (db);
					this.managerTable.Add(dbId, component);
				}

				var isDefault = XmlUtil.GetAttributeBool(element, "default", false);
				if (this.defaultManager == null || isDefault)
					this.defaultManager = component;
			}
		}

		public MergeFTMPersonManager ftmPersonManager (int dbID) {
			PersonManager defaultManager = null;

			managerTable.TryGetValue (dbID, out defaultManager);

			return defaultManager as MergeFTMPersonManager;
		}

		/// <summary>
		/// Add diagnostic statistics about a specific component for reporting purposes
		/// </summary>
		/// <param name="statistics">Collects statistics for a component</param>
		public void GetStatistics (List<ComponentStatistic> statistics)
		{
			foreach (PersonManager manager in managerList)
				((RecordLinkingComponent)manager).GetStatistics(statistics);
		}

		/// <summary>
		/// Dispose managed resources if any
		/// </summary>
		public void Dispose ()
		{
			foreach (PersonManager manager in managerList)
				((IDisposable)manager).Dispose();
		}

		/// <summary>
		/// Match the source record to a person, but we don't look for the consolidation table matches,
		/// we just building profile on a source database only identify matches that are exact matches on the
		/// database PID, GID, _PID, etc.
		/// </summary>
		/// <param name="consolidationTable"></param>
		/// <param name="source"></param>
		/// <returns></returns>
		public Person GetPerson(ConsolidationTable consolidationTable, SourceRecord source)
		{
			PersonManager personManager;
			if (!this.managerTable.TryGetValue(source.DbId, out personManager))
				personManager = this.defaultManager;

			return personManager.GetPerson(consolidationTable, source);
		}

		public FamilyRelation GetFamily(FamilyId familyId)
		{
			// note: Family profile interface is deprecated, just use the ATM/FTM context lookup instead
			return new FamilyRelation(familyId);
		}
	}


}
