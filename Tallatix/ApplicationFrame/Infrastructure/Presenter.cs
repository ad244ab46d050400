using System;
using Tallatix.ApplicationFrame.CompositeUI;
using Tallatix.ApplicationFrame.Infrastructure;
using Tallatix.ApplicationFrame.Infrastructure.Services;
using Tallatix.ApplicationFrame.CompositeUI.SmartParts;
using System.Collections.Generic;
using System.Reflection;
using Valvavel.Core.Presentation.UniversalDataBinding;
using Tallatix.BusinessComponents.Core.Objects;
using Tallatix.ApplicationFrame.Modules.HelpProvider.Services;
using System.ComponentModel;
using System.Collections;

namespace Tallatix.ApplicationFrame.Infrastructure
{

	#region public abstract class Presenter : PresenterBase, ISmartPartInfoProvider, IDataErrorInfo
	/// <summary>
	/// Presenter class with IDataErrorInfo and ISmartPartInfoProvider implementation.
	/// </summary>
	public abstract class Presenter : PresenterBase, ISmartPartInfoProvider, IDataErrorInfo
	{
		private string _id					= null;
		#region stateDependency related fields
		private bool _stateDependencyEventhandlersAdded = false;
		private Dictionary<string, PropertyInfo> _smartPartDependingProperties = new Dictionary<string, PropertyInfo>();
		/// <summary>
		/// Static, so the guard is shared by every presenter instance. Each constructor call also
		/// reassigns it, which drops entries a running FireSmartPartDependenciesChanged on another
		/// instance may still be using.
		/// </summary>
		private static Dictionary<string, bool> _smartPartDependenciesAlreadyFired = new Dictionary<string, bool>();
		private bool _smartPartDependenciesChanging = false;
		/// <summary>
		/// Static re-entrancy guard per property name, shared across all instances and reassigned
		/// in every constructor.
		/// </summary>
		private static Dictionary<string, bool> _statesAlreadyFired = new Dictionary<string, bool>();
		private Dictionary<string, PropertyInfo> _stateDependingProperties = new Dictionary<string, PropertyInfo>();
		private bool _changingFromInside = false;
		private string _changedPropertyName = null;
		#endregion

		private bool _workspaceEventhandlersAdded = false;
		private IHelpProviderService _helpProviderService;

		private WorkItem _workItem = null;
		private PairValueDictionary<string, int, string> _propertyReplacements;
		/// <summary>
		/// Initializes a new instance of the Presenter class
		/// </summary>
		protected Presenter()
			: base()
		{
			// These static guard dictionaries are replaced on every construction. Any guard
			// entries set at that moment are lost.
			_statesAlreadyFired = new Dictionary<string, bool>();
			_smartPartDependenciesAlreadyFired = new Dictionary<string, bool>();
			_stateDependingProperties = new Dictionary<string, PropertyInfo>();
			_smartPartDependingProperties = new Dictionary<string, PropertyInfo>();
			_propertyReplacements = new PairValueDictionary<string, int, string>();
			// Runs in the base constructor, so GetType() already returns the most derived type and
			// its marked properties are found. Derived field initializers have not run yet.
			MapProperties();
		}

		/// <summary>
		/// Registers eventhandlers on the containing workspace
		/// </summary>
		protected virtual void AddWorkspaceEventHandlers()
		{
			if (!_workspaceEventhandlersAdded)
			{
				_workspaceEventhandlersAdded = true;
				if (WorkItem != null)
				{
					IWorkspaceLocatorService wlc = WorkItem.Services.Get<IWorkspaceLocatorService>();
					if (wlc != null)
					{
						IWorkspace wks = wlc.FindContainingWorkspace(WorkItem, View);
						if (wks != null)
						{
							wks.SmartPartClosing += new EventHandler<WorkspaceCancelEventArgs>(wks_SmartPartClosing);
							wks.SmartPartActivated += new EventHandler<WorkspaceEventArgs>(wks_SmartPartActivated);
						}
					}
				}
			}
		}

		/// <summary>
		/// unregisters eventhandlers on the containing workspace
		/// </summary>
		protected virtual void RemoveWorkspaceEventHandlers()
		{
			if (_workspaceEventhandlersAdded)
			{
				_workspaceEventhandlersAdded = false;
				if (WorkItem != null)
				{
					IWorkspaceLocatorService wlc = WorkItem.Services.Get<IWorkspaceLocatorService>();
					if (wlc != null)
					{
						IWorkspace wks = wlc.FindContainingWorkspace(WorkItem, View);
						if (wks != null)
						{
							wks.SmartPartClosing -= new EventHandler<WorkspaceCancelEventArgs>(wks_SmartPartClosing);
							wks.SmartPartActivated -= new EventHandler<WorkspaceEventArgs>(wks_SmartPartActivated);
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the WorkItem which contains this <see cref="Presenter"/>.
		/// </summary>
		[ServiceDependency]
		public WorkItem WorkItem
		{
			get { return _workItem; }
			set
			{
				_workItem = value;
				// Throws if the injected value is null. If the view is not yet a registered smart
				// part, _id keeps its old value and Id retries the lookup later.
				foreach (KeyValuePair<string, object> smartPart in _workItem.SmartParts)
				{
					if (smartPart.Value == View)
					{
						_id = smartPart.Key;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Gets the key of the control in the parent WorkItem's
		/// SmartParts collection.
		/// </summary>
		public string Id
		{
			get
			{
				// Lazy lookup, because the view may be added to SmartParts after WorkItem was
				// injected. Result stays null while the view is not registered.
				if (_id == null)
				{
					foreach (KeyValuePair<string, object> smartPart in _workItem.SmartParts)
					{
						if (smartPart.Value == View)
						{
							_id = smartPart.Key;
							break;
						}
					}
				}
				return _id;
			}
		}

		/// <summary>
		/// Closes the current view from its container. 
		/// </summary>
		protected override void CloseView()
		{
			if (WorkItem != null)
			{
				// Runs the bound ClosePresenter action, which unhooks the handlers, before the
				// binding component is disposed and the view is closed. Swapping these steps would
				// run the action on a disposed component.
				View.DataBindingComponent.RunAction("ClosePresenter");
				View.DataBindingComponent.Dispose();
				IWorkspaceLocatorService wlc = WorkItem.Services.Get<IWorkspaceLocatorService>();
				if (wlc != null)
				{
					IWorkspace wks = wlc.FindContainingWorkspace(WorkItem, View);
					if (wks != null)
					{
						wks.Close(View);
					}
				}
			}
		}

		/// <summary>
		/// Virtual method which gets called after the view has been created.
		/// For Windows Forms, this means that the OnLoad event has been called.
		/// Automatically calls AddWorkspaceEventHandlers()
		/// </summary>
		public override void OnViewReady()
		{
			AddWorkspaceEventHandlers();
		}

		/// <summary>
		/// Handles the smart part activation.
		/// Only calls the virtual SmartPartActivated Method for the own view
		/// </summary>
		private void wks_SmartPartActivated(object sender, WorkspaceEventArgs e)
		{
			if (e.SmartPart == View)
			{
				SmartPartActivated(sender, e);
			}
		}

		/// <summary>
		/// Virtual method called when the smart part is activated.
		/// </summary>
		protected virtual void SmartPartActivated(object sender, WorkspaceEventArgs e)
		{
		}

		/// <summary>
		/// Handles the closing event.
		/// Calls the SmartPartClosing Method for the own SmartPart
		/// </summary>
		private void wks_SmartPartClosing(object sender, WorkspaceCancelEventArgs e)
		{
			if (e.SmartPart == View)
			{
				SmartPartClosing(sender, e);
			}
		}

		/// <summary>Virtual method which gets called while closing the view.
		/// </summary>
		protected virtual void SmartPartClosing(object sender, WorkspaceCancelEventArgs e)
		{

		}

		/// <summary>Called when the view has been set via constructor or
		/// the View property.
		/// In This method InitBindings and InitActions are called.
		/// Override to gain full control.
		/// Call this base implementation at the end of your new OnViewset Method.
		/// </summary>
		protected override void OnViewSet()
		{
			// Order matters: the marked properties get their shared values before bindings and
			// actions are set up, and the change handlers are attached last, so the initial load
			// does not raise echo events.
			InitStateDependencyProperties();
			OnStateDependencyPropertiesInitialized();

			InitSmartPartDependencyProperties();

			InitBindings();
			InitActions();

			AddStateDependencyEventHandlers();
			AddSmartPartDependencyEventHandlers();
		}

		/// <summary>
		///  Gets or sets the HelpProviderService which is used for custom help implementation.
		/// </summary>
		[ServiceDependency]
		public IHelpProviderService HelpProviderService
		{
			get
			{
				return _helpProviderService;
			}
			set
			{
				_helpProviderService = value;
			}
		}

        /// <summary>
		/// Opens the help according to the HelpProviderService calls the Help provider service if it is not null
		/// </summary>
		[BindingAction("HelpAction")]
		public virtual void HelpAction()
		{
			if (_helpProviderService != null)
			{
				// The help key is the full type name of the view, not of the presenter.
				HelpProviderService.CallHelp(this.View.GetType().FullName);
			}
		}

		#region ClosePresenter
		/// <summary>
		/// Called when the Presenter should close itself; removes some eventhandlers
		/// </summary>
		[BindingAction("ClosePresenter")]
		public override void ClosePresenter()
		{
			RemoveStateDependencyEventHandlers();
			RemoveSmartPartDependencyEventHandlers();
			RemoveWorkspaceEventHandlers();
		}
		#endregion

		#region PropertyReplacemenmts
		/// <summary>
		/// Gives access to the PropertyReplacements Dictionary<string, PairValues<int, string> 
		/// to add custom PropertyReplacements for this Presenter
		///  int: segCountFromBack, string: NewVal
		/// </summary>
		public PairValueDictionary<string, int, string> PropertyReplacements
		{
			get { return _propertyReplacements; }
		}
		#endregion

		#region helper methods for property existance check
		/// <summary>
		/// Verifies that the given property name exists at runtime
		/// Called by SmartPartDependencies and StateDependencies
		/// Throws a <see cref="System.InvalidOperationException"/> when the property doesn't exist.
		/// </summary>
		/// <param name="propertyName">PropertyName to verify.</param>
		protected void VerifyPropertyExists(string propertyName)
		{
			PropertyInfo pi = this.GetType().GetProperty(propertyName);
			if (pi == null)
			{
				throw new InvalidOperationException("Property Name " + propertyName + " not found");
			}
		}
		#endregion

        #region SetFocus

		/// <summary>
		/// This value should be choosen if nothing could be determined. 
		/// Set this value to SetFocusPropertyName in the business layer
		/// </summary>
		public static string FocusPropertyNameUnknownValue
		{
			get { return "unknown"; }
		}

		/// <summary>
		/// Depth-first search for the first business object with a non-empty FocusPropertyPath.
		/// Lists are searched by position, and other objects through their public instance
		/// properties. Returns a path relative to obj, plus list indices from outermost to
		/// innermost. Example: error at item 3 of a list, whose Address has FocusPropertyPath
		/// "Zip", gives path "Address.Zip" and indexes [3].
		/// </summary>
		private static bool FindPlausiErrorByObject(object obj, bool clearWhenFound, out string propertyPath, out int[] indexArray, out RuleSeverity severity)
		{
			propertyPath = "";
			indexArray = null;
			severity = default(RuleSeverity);

			if (obj == null)
				return false;

			IBusinessObject businessObj = obj as IBusinessObject;
			if (businessObj != null && !string.IsNullOrEmpty(businessObj.FocusPropertyPath))
			{
				propertyPath = businessObj.FocusPropertyPath;
				severity = businessObj.FocusSeverity;
				if (clearWhenFound)
				{
					// Clearing makes the next search move on to the next error.
					businessObj.FocusPropertyPath = "";
				}
				return true;
			}

			// IList is checked after IBusinessObject, so an object that is both is first asked for
			// its own focus path.
			IList businessCollAsIList = obj as IList;

			if (businessCollAsIList != null)
			{
				for (int i = 0; i < businessCollAsIList.Count; i++)
				{
					object item = businessCollAsIList[i];
					string propPathAsPartOfObject;
					int[] indexAsPartOfObject;
					bool found = FindPlausiErrorByObject(item, clearWhenFound, out propPathAsPartOfObject, out indexAsPartOfObject, out severity);
					if (found)
					{
						propertyPath = propPathAsPartOfObject;
						int indexAsPartOfObjectLen = 0;
						if (indexAsPartOfObject != null)
							indexAsPartOfObjectLen = indexAsPartOfObject.Length;
						// Adds this list position in front of any nested indexes. Example: i = 2
						// and inner [5] give [2, 5].
						indexArray = new int[1 + indexAsPartOfObjectLen];
						indexArray[0] = i;
						for (int j = 0; j < indexAsPartOfObjectLen; j++)
						{
							indexArray[1 + j] = indexAsPartOfObject[j];
						}
						return true;
					}
				}
				// A list never falls through to property reflection. An empty list or a list with
				// no error returns false.
				return false;
			}

			Type type = obj.GetType();
			PropertyInfo[] propinfoArray = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);

			foreach (PropertyInfo pi in propinfoArray)
			{
				// These properties are skipped. Parent would lead back up the object graph and
				// could loop without end.
				if (pi.Name == "Parent")
					continue;
				if (pi.Name == "HasPlausiError")
					continue;
				if (pi.Name == "BrokenRulesCollection")
					continue;

				object val = null;
				bool error = false;
				try
				{
					val = pi.GetValue(obj, null);
				}
				catch (System.Exception)
				{
					// Indexer properties can throw an exception.
					// Otherwise eat the exception and prevent that developer-time exceptions are
					// generated.
					error = true;
				}
				if (error)
					continue;

				// Only business objects and business collections are followed. Plain values and
				// other object graphs are not searched.
				if (val is IBusinessObject || val is IBusinessCollection)
				{
					string propPathAsPartOfObject;
					int[] indexAsPartOfObject;
					bool found = FindPlausiErrorByObject(val, clearWhenFound, out propPathAsPartOfObject, out indexAsPartOfObject, out severity);
					if (found)
					{
						// The property name goes in front of the nested path. The indexes pass
						// through unchanged, because this level adds no list position.
						propertyPath = pi.Name + "." + propPathAsPartOfObject;
						indexArray = indexAsPartOfObject;
						return true;
					}
				}
			}

			return false;
		}

		private IBindingDictionary GetBindingDictionaryFromView()
		{
			if (View == null)
				throw new System.InvalidOperationException("No View set");

			DataBindingComponent dbc = View.DataBindingComponent;
			if (dbc == null)
				throw new System.InvalidOperationException("No DataBindingComponent in View set");

			if (dbc.BindingDictionary == null)
				throw new System.InvalidOperationException("DataBindingComponent has no BindingDictionary");

			return dbc.BindingDictionary;
		}

		private bool FindPlausiError(string bindingName, string[] propertyNames, bool clearWhenFound, out string propertyPath, out int[] indexArray, out RuleSeverity severity)
		{
			bool found = false;
			propertyPath = string.Empty;
			indexArray = null;
			severity = default(RuleSeverity);

			if (bindingName == null)
				throw new System.ArgumentNullException("bindingName");

			// Null means search the whole binding source, but an empty array is rejected.
			if (propertyNames != null && propertyNames.Length < 1)
				throw new System.InvalidOperationException("empty propertyNames array obtained");

			bindingName = bindingName.Trim();

			IBindingDictionary dict = GetBindingDictionaryFromView();

			IBinding binding;
			if (!dict.TryGetValue(bindingName, out binding))
				throw new System.InvalidOperationException("BindingDictionary has no item with key " + bindingName);

			object bindingSource = binding.Source;
			if (bindingSource != null)
			{
				if (propertyNames == null)
				{
					object obj = bindingSource;
					found = FindPlausiErrorByObject(obj, clearWhenFound,  out propertyPath, out indexArray, out severity);
				}
				else
				{
					// Names are tried in the given order and the first error found wins. An
					// unknown name throws, even if an earlier name had no error.
					foreach (string propName in propertyNames)
					{
						string propNameTrimmed = propName.Trim();

						PropertyInfo propInfo = bindingSource.GetType().GetProperty(propNameTrimmed);
						if (propInfo == null)
							throw new System.InvalidOperationException("Property " + propNameTrimmed + " not found");

						object obj = propInfo.GetValue(bindingSource, null);
						found = FindPlausiErrorByObject(obj, clearWhenFound, out propertyPath, out indexArray, out severity);
						if (found)
						{
							// The final path is relative to the binding source, for example
							// "Customer.Address.Zip".
							propertyPath = propNameTrimmed + "." + propertyPath;
							break;
						}
					}
				}
			}

			return found;
		}

		/// <summary>
		/// Responsible for setting focus according to BusinessObject-Focus properties
		/// </summary>
		/// <param name="bindingName">the name of the binding which focus method should be called</param>
		/// <param name="propertyNames">propertyName (with or without index)</param>
		/// <param name="clearWhenFound">should this method clear and recurse when property is found?</param>
		protected void SetFocusAccordingPlausi(string bindingName, string[] propertyNames, bool clearWhenFound)
		{
			string propertyPath;
			int[] indexArray;
			RuleSeverity severity;
			bool found = FindPlausiError(bindingName, propertyNames, clearWhenFound, out propertyPath, out indexArray, out severity);
			if (found)
			{
				propertyPath = ApplyReplacements(bindingName, propertyPath);
				SetFocus(bindingName, propertyPath, indexArray, severity);
			}			
		}

		/// <summary>
		/// Overload. 
		/// </summary>
		protected void SetFocusAccordingPlausi(string bindingName, string[] propertyNames)
		{
			bool clearWhenFound = true;
			SetFocusAccordingPlausi(bindingName, propertyNames, clearWhenFound);
		}

		/// <summary>
		/// Overload for usage from declarative methods
		/// </summary>
		protected void SetFocusAccordingPlausi(string bindingName, string propertyNamesCommaSeparated, bool clearWhenFound)
		{
			string[] propertyNames = null;
			if (propertyNamesCommaSeparated == null)
				throw new System.ArgumentNullException("propertyNamesCommaSeparated");
			// "*" stands for all properties and is passed on as null. Names come from a plain
			// comma split; each one is trimmed later.
			if (propertyNamesCommaSeparated != "*")
			{
				propertyNames = propertyNamesCommaSeparated.Split(',');
			}
			SetFocusAccordingPlausi(bindingName, propertyNames, clearWhenFound);
		}

		/// <summary>
		/// Overload for usage from declarative methods
		/// </summary>
		protected void SetFocusAccordingPlausi(string bindingName, string propertyNamesCommaSeparated)
		{
			bool clearWhenFound = true;
			SetFocusAccordingPlausi(bindingName, propertyNamesCommaSeparated, clearWhenFound);
		}

		private bool FindPlausiError(bool clearWhenFound, out string bindingName, out string propertyPath, out int[] indexArray, out RuleSeverity severity)
		{
			bool found = false;
			bindingName = string.Empty;
			propertyPath = string.Empty;
			indexArray = null;
			severity = default(RuleSeverity);

			IBindingDictionary dict = GetBindingDictionaryFromView();
			
			// Bindings are searched in the dictionary's enumeration order, and the first one with
			// an error is used.
			foreach (KeyValuePair<string, IBinding> pair in dict)
			{
				IBinding binding = pair.Value;
				object bindingSource = binding.Source;

				if (bindingSource != null)
				{
					found = FindPlausiErrorByObject(bindingSource, clearWhenFound, out propertyPath, out indexArray, out severity);
					if (found)
					{
						bindingName = pair.Key;
						break;
					}
				}
			}
			return found;
		}

		#region SetFocusAccordingPlausi
		/// <summary>
		/// Overload of SetFocus
		/// does not query for PropertyNames
		/// calls FindPlausiError() recursivly
		/// Calls FindPlausiErrorByObject for FocusProperties
		/// </summary>
		/// <param name="portraySeverity">determines if the "Visual Severity" should be set</param>
		/// <param name="clearWhenFound">determines if the Focus Properties in the business object should be cleared</param>
		protected virtual void SetFocusAccordingPlausi(bool portraySeverity, bool clearWhenFound)
		{
			string bindingName;
			string propertyPath;
			int[] indexArray;
			RuleSeverity severity;
			bool found = FindPlausiError(clearWhenFound, out bindingName, out propertyPath, out indexArray, out severity);
			if (found)
			{
				propertyPath = ApplyReplacements(bindingName, propertyPath);
				// Passing null for the severity moves the focus without showing it visually.
				RuleSeverity? usedSeverity = severity;
				if (!portraySeverity)
				{
					usedSeverity = null;
				}
				SetFocus(bindingName, propertyPath, indexArray, usedSeverity);
			}
		}

		/// <summary>
		/// Overload of SetFocus
		/// does not query for PropertyNames
		/// calls FindPlausiError() recursivly
		/// Calls FindPlausiErrorByObject for FocusProperties
		/// </summary>
		/// <param name="clearWhenFound">determines if the Focus Properties in the business object should be cleared</param>
		protected virtual void SetFocusAccordingPlausi(bool clearWhenFound)
		{
			string bindingName;
			string propertyPath;
			int[] indexArray;
			RuleSeverity severity;
			bool found = FindPlausiError(clearWhenFound, out bindingName, out propertyPath, out indexArray, out severity);
			if (found)
			{
				propertyPath = ApplyReplacements(bindingName, propertyPath);
				SetFocus(bindingName, propertyPath, indexArray, severity);
			}
		}

		/// <summary>
		/// Overload of SetFocus
		/// does not query for PropertyNames
		/// calls FindPlausiError() recursivly
		/// Calls FindPlausiErrorByObject for FocusProperties
		/// </summary>
		protected virtual void SetFocusAccordingPlausi()
		{
			bool clearWhenFound = true;
			SetFocusAccordingPlausi(clearWhenFound);
		}
		#endregion

		/// <summary>
		/// Checks whether a plausi error exists according to BusinessObject-Focus properties and the focus can be set to it
		/// </summary>
		/// <param name="bindingName">the name of the binding which focus method should be called</param>
		/// <param name="propertyNames">propertyName (with or without index)</param>
		protected bool HasPlausiErrorInternal(string bindingName, string[] propertyNames)
		{
			// Only checks, never clears, so a later SetFocusAccordingPlausi still finds the same
			// error.
			bool clearWhenFound = false;
			string propertyPath;
			int[] indexArray;
			RuleSeverity severity;
			bool found = FindPlausiError(bindingName, propertyNames, clearWhenFound, out propertyPath, out indexArray, out severity);
			if (found)
			{
				propertyPath = ApplyReplacements(bindingName, propertyPath);
				bool possible = IsSetFocusPossible(bindingName, propertyPath, indexArray);
				return possible;
			}
			return false;
		}

		/// <summary>
		/// Overload for usage from declarative methods
		/// </summary>
		protected bool HasPlausiErrorInternal(string bindingName, string propertyNamesCommaSeparated)
		{
			string[] propertyNames = null;
			if (propertyNamesCommaSeparated == null)
				throw new System.ArgumentNullException("propertyNamesCommaSeparated");
			if (propertyNamesCommaSeparated != "*")
			{
				propertyNames = propertyNamesCommaSeparated.Split(',');
			}
			bool found = HasPlausiErrorInternal(bindingName, propertyNames);
			return found;
		}

        protected bool HasPlausiErrorInternal()
		{
			bool clearWhenFound = false;
			string bindingName;
			string propertyPath;
			int[] indexArray;
			RuleSeverity severity;
			bool found = FindPlausiError(clearWhenFound, out bindingName, out propertyPath, out indexArray, out severity);
			if (found)
			{
				propertyPath = ApplyReplacements(bindingName, propertyPath);
				bool possible = IsSetFocusPossible(bindingName, propertyPath, indexArray);
				return possible;
			}
			return false;
		}

		/// <summary>
		/// Calls IView.IsSetFocusPossible Method if View is set
		/// </summary>
		protected virtual bool IsSetFocusPossible(string bindingName, string propertyPath, int[] indexArray)
		{
			// Throws when View is null or does not implement IView.
			bool possible = (this.View as IView).IsSetFocusPossible(bindingName, propertyPath, indexArray);
			return possible;
		}

		/// <summary>
		/// Applies PropertyReplacements for the given PropertyPath
		/// </summary>
		private string ApplyReplacements(string bindingName, string propertyPath)
		{
			string resultPropertyPath = propertyPath;

			if (!string.IsNullOrEmpty(propertyPath))
			{
				string fullPath = bindingName + "." + propertyPath;

				foreach (KeyValuePair<string, PairValues<int, string>> item in PropertyReplacements)
				{
					string origPath = item.Key;

					string[] origPathSegs = origPath.Split('.');

					// Matching is a plain string prefix test, not segment-aware, so a key
					// "B.Creation" also matches "B.CreationTime.BaseDate". The first matching
					// entry in dictionary order wins and the loop stops.
					if (fullPath.StartsWith(origPath))
					{
						string fullPathWithReplacements = string.Empty;

						int segCountFromBack = item.Value.Value1;
						string sNewVal = item.Value.Value2;

						string[] fullPathSegs = fullPath.Split('.');

						int origPathLastSegIdx = origPathSegs.Length - 1;
						// Index in the dot-split full path (binding name at index 0) where sNewVal
						// is written: last segment index of the key minus segCountFromBack plus
						// one. Example: key "Binding.CreationTime" (last index 1) with count 2
						// gives 0, so the binding name itself would be replaced.
						int newValCharIdx = origPathLastSegIdx - segCountFromBack + 1;
						bool replacingSeg = false;

						// The binding name is segment 0 and must survive, so the count has to be
						// smaller than the number of segments in the full path.
						if (segCountFromBack >= fullPathSegs.Length)
						{
							throw new System.InvalidOperationException("segCountFromBack must not include the bindingName");
						}

						// Copies segments up to the new-value index, writes sNewVal once in place
						// of the segments from there through the key's last segment index, then
						// copies the rest. Example: full "B.CreationTime.BaseDate", key
						// "B.CreationTime", count 1 gives "B.NewVal.BaseDate".
						for (int i = 0; i < fullPathSegs.Length; i++)
						{
							if (i == (newValCharIdx))
							{
								replacingSeg = true;
								if (!string.IsNullOrEmpty(fullPathWithReplacements))
								{
									fullPathWithReplacements += ".";
								}
								fullPathWithReplacements += sNewVal;
							}
							if (!replacingSeg)
							{
								if (!string.IsNullOrEmpty(fullPathWithReplacements))
								{
									fullPathWithReplacements += ".";
								}
								fullPathWithReplacements += fullPathSegs[i];
							}
							if (i == (origPathLastSegIdx))
							{
								replacingSeg = false;
							}
						}

						// The result must still begin with the binding name so it can be cut off
						// again. This fails when the replacement range covered segment 0.
						if (!fullPathWithReplacements.StartsWith(bindingName + "."))
						{
							throw new System.InvalidOperationException("fullPathWithReplacements doesn't start with bindingName");
						}

						// Returns the path relative to the binding, without "bindingName.".
						resultPropertyPath = fullPathWithReplacements.Substring(bindingName.Length + 1);

						break;
					}
				}
			}
			return resultPropertyPath;
		}

		/// <summary>
		/// Sets the focus to a specified control
		/// Calls the View's SetFocus method
		/// </summary>
		/// <param name="bindingName">the binding key (as used in Presenter.PropertyRelations)</param>
		/// <param name="propertyPath">the propertyPath</param>
		public virtual bool SetFocus(string bindingName, string propertyPath, int[] indexArray, RuleSeverity? severity)
		{
			if (View != null)
			{
				return (View as IView).SetFocus(bindingName, propertyPath, indexArray, severity);
			}
			return false;
		}
		#endregion

		#region SmartPartDependencies related methods

		/// <summary>
		/// Triggers events for SmartPartDependencies
		/// </summary>
		/// <param name="propertyName">the property name to query for SmartPartDependencyAttribute</param>
		protected virtual void FireSmartPartDependenciesChanged(string propertyName)
		{
			//avoid firing if component is dispossed
			if (WorkItem != null)
			{
				//avoid loops
				if (!_smartPartDependenciesAlreadyFired.ContainsKey(propertyName) || !_smartPartDependenciesAlreadyFired[propertyName])
				{
					// Flag set while the value is pushed, so re-entrant calls for the same name do
					// nothing. It is not reset if the push throws, and the property then stays
					// blocked.
					_smartPartDependenciesAlreadyFired[propertyName] = true;

					if (_smartPartDependingProperties.ContainsKey(propertyName))
					{
						// Makes OnSmartPartDependenciesChanged ignore the event raised by its own
						// SetValue.
						_smartPartDependenciesChanging = true;

						PropertyInfo pinfo = _smartPartDependingProperties[propertyName];
						object valueInState = WorkItem.SmartPartDependencies.GetValue(Id, propertyName);
						object valueInMemory = (object) pinfo.GetValue(this, null);

						// Uses reference comparison: boxed value types and equal strings held in
						// separate instances always count as different and are written again.
						if (valueInState == null || valueInState != valueInMemory)
						{
							WorkItem.SmartPartDependencies.SetValue(Id, propertyName, valueInMemory);
						}

						_smartPartDependenciesChanging = false;
					}

					_smartPartDependenciesAlreadyFired[propertyName] = false;
				}
			}
		}

		/// <summary>
		/// Adds the SmartPartDependencies event handler
		/// </summary>
		protected virtual void AddSmartPartDependencyEventHandlers()
		{
			if (_workItem != null)
			{
				// Link the event handler to receive SmartPartDependencies changed events.
				_workItem.SmartPartDependencies.SmartPartDependenciesChanged += new EventHandler<SmartPartDependenciesChangedEventArgs>(OnSmartPartDependenciesChanged);
			}
		}


		/// <summary>
		/// On SmartPartDependencies event handler
		/// Sets the properties marked with SmartPartDependencyAttribute
		/// </summary>
		private void OnSmartPartDependenciesChanged(object sender, SmartPartDependenciesChangedEventArgs e)
		{
			// Only if a change is initiated from the outside of this presenter and is meant for this smart part
			if (!_smartPartDependenciesChanging && _smartPartDependingProperties.ContainsKey(e.Key) && e.Value.IsForSmartPartId(Id))
			{
				PropertyInfo pi = _smartPartDependingProperties[e.Key];
				pi.SetValue(this, e.Value.Value, null);
			}
		}

		/// <summary>
		/// Removes the SmartPartDependencies event handler
		/// </summary>
		protected virtual void RemoveSmartPartDependencyEventHandlers()
		{
			if (_workItem != null)
			{
				// Remove link to SmartPartDependencyAttribute events.
				_workItem.SmartPartDependencies.SmartPartDependenciesChanged -= new EventHandler<SmartPartDependenciesChangedEventArgs>(OnSmartPartDependenciesChanged);
			}
		}	

		/// <summary>
		/// Initializes all properties marked with SmartPartDependencyAttribute with the value in SmartPart's StateDependencies
		/// </summary>
		private void InitSmartPartDependencyProperties()
		{
			// Get values from SmartPartDependencies and set it locally to the marked properties
			foreach (PropertyInfo pi in _smartPartDependingProperties.Values)
			{
				// Writes whatever the shared store returns, so a property type that cannot take
				// that value (for example null for a value type) throws here.
				pi.SetValue(this, WorkItem.SmartPartDependencies.GetValue(Id, pi.Name), null);
			}
		}
		#endregion

		#region StateDependencyProperties related methods

		/// <summary>
		/// Adds the state changed event handler
		/// </summary>
		protected virtual void AddStateDependencyEventHandlers()
		{
			if (!_stateDependencyEventhandlersAdded)
			{
				_stateDependencyEventhandlersAdded = true;
				if (_workItem != null)
				{
					// Link the event handler to receive state changed events.
					_workItem.State.StateChanged += new EventHandler<StateChangedEventArgs>(State_StateChanged);
				}
			}
		}

		protected virtual void RemoveStateDependencyEventHandlers()
		{
			if (_stateDependencyEventhandlersAdded)
			{
				_stateDependencyEventhandlersAdded = false;
				if (_workItem != null)
				{
					// Remove link to state changed events.
					_workItem.State.StateChanged -= new EventHandler<StateChangedEventArgs>(State_StateChanged);
				}
			}
		}

		/// <summary>
		/// Initializes all properties marked with StateDependencyAttribute with the value in State
		/// </summary>
		private void InitStateDependencyProperties()
		{
			// Get values from state and set it locally to the marked properties
			foreach (PropertyInfo pi in _stateDependingProperties.Values)
			{
				// Skips properties that are currently being pushed into State by FireStateChanged,
				// so their value is not overwritten.
				if (!_statesAlreadyFired.ContainsKey(pi.Name) || !_statesAlreadyFired[pi.Name])
				{
					_statesAlreadyFired[pi.Name] = true;
					pi.SetValue(this, WorkItem.State[pi.Name], null);
					_statesAlreadyFired[pi.Name] = false;
				}
			}
		}

		/// <summary>
		/// Called when the state dependency properties were initialized.
		/// </summary>
		protected virtual void OnStateDependencyPropertiesInitialized() { }

		/// <summary>
		/// Gets all the PropertyInfos which are marked with the StateDependencyAttribute.
		/// </summary>
		private void MapProperties()
		{
			Type type = this.GetType();

			foreach (PropertyInfo propertyInfo in type.GetProperties())
			{
				foreach (Attribute attribute in Attribute.GetCustomAttributes(propertyInfo))
				{
					StateDependencyAttribute sda = attribute as StateDependencyAttribute;

					if (sda != null)
					{
						// Dictionary.Add throws on a duplicate name, for example when a property
						// hides one with the same name.
						_stateDependingProperties.Add(propertyInfo.Name, propertyInfo);
					}

					SmartPartDependencyAttribute spda = attribute as SmartPartDependencyAttribute;

					if (spda != null)
					{
						_smartPartDependingProperties.Add(propertyInfo.Name, propertyInfo);
					}

					PropertyReplacementAttribute replAtt = attribute as PropertyReplacementAttribute;
					if (replAtt != null)
					{
						String newVal = propertyInfo.Name;
						// The key is the original path prefix. The value pairs the segment count
						// with the marked property's name, which becomes the replacement segment.
						// Two attributes with the same prefix throw.
						PropertyReplacements.Add(replAtt.OriginalPropertyPathStartsWith, replAtt.SegCountFromBackOfOriginalPropertyPathStartsWithToReplace, newVal);
					}
				}
			}
		}

		/// <summary>
		/// Event handler for state´s global event which is thrown when a state is manipulated.
		/// Sets the properties marked with StateDependencyAttribute
		/// </summary>
		private void State_StateChanged(object sender, StateChangedEventArgs e)
		{
			//changes from outside only
			if ((_changingFromInside && !_changedPropertyName.Equals(e.Key)) || !_changingFromInside)
			{
				// Reference comparison, so boxed values that are equal but are separate instances
				// still count as changed.
				if (e.NewValue != e.OldValue)
				{
					if (_stateDependingProperties.ContainsKey(e.Key))
					{
						PropertyInfo pi = _stateDependingProperties[e.Key];
						//use the value which was provided with the event
						pi.SetValue(this, e.NewValue, null);
					}
				}
			}
		}

		protected virtual void FireStateChanged(string propertyName)
		{
			if (WorkItem != null)
			{
				//avoid loops
				if (!_statesAlreadyFired.ContainsKey(propertyName) || !_statesAlreadyFired[propertyName])
				{
					_statesAlreadyFired[propertyName] = true;

					if (_stateDependingProperties.ContainsKey(propertyName))
					{
						// Marks the key being written, so State_StateChanged skips the echo of
						// this write.
						_changingFromInside = true;
						_changedPropertyName = propertyName;

						PropertyInfo pinfo = _stateDependingProperties[propertyName];

						//set directly if value in state is different from current value in memory
						if (WorkItem.State[propertyName] == null || WorkItem.State[propertyName] != pinfo.GetValue(this, null))
						{
							WorkItem.State[propertyName] = pinfo.GetValue(this, null);
						}

						//restore use of new value stored in event args
						_changingFromInside = false;
					}

					_statesAlreadyFired[propertyName] = false;
				}
			}
		}
		#endregion

		/// <summary>
		/// Releases the unmanaged resources used by the presenter and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Removes the presenter from its work item's Items.
				if (_workItem != null)
					_workItem.Items.Remove(this);
			}
		}

		#region IDataErrorInfo Members

		private string _error = null;

		public string Error
		{
			get
			{
				return _error;
			}
			set
			{
				_error = value;
			}
		}

		public string this[string columnName]
		{
			// Always returns an empty string, so no single field ever reports an error through
			// this indexer.
			get { return ""; }
		}

		public override void FirePropertyChanged(string propertyName)
		{
			base.FirePropertyChanged(propertyName);
			if (WorkItem != null)
			{
				// The state is pushed before the smart-part dependencies. Both run only once a
				// work item is set.
				FireStateChanged(propertyName);
				FireSmartPartDependenciesChanged(propertyName);
			}
		}
		#endregion

		#region ISmartPartInfoProvider Members
		/// <summary>
		/// Gets the SmartPart using reflection. This way the subclass need no implementations of this method.
		/// </summary>
		public virtual ISmartPartInfo GetSmartPartInfo(Type smartPartInfoType)
		{
			// The info type must have a public parameterless constructor and implement
			// ISmartPartInfo, or this throws.
			ISmartPartInfo spi = (ISmartPartInfo) Activator.CreateInstance(smartPartInfoType);
			return spi;
		}

		#endregion

		#region Dispatch

		private delegate void ActionDelegate();

		#endregion
	}
	#endregion


	#region class WizardPresenter

	/// <summary>
	/// Presenter class for Wizards
	/// </summary>
	public class WizardPresenter : Presenter
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="WizardPresenter"/>.
		/// </summary>
		public WizardPresenter() : base()
		{
		}

		/// <summary>
		/// Gets the view as an IBaseWizardView
		/// </summary>
		public IBaseWizardView WizardView
		{
			get
			{
				return (this.View as IBaseWizardView);
			}
		}

        /// <summary>
		/// Opens the help according to the HelpProviderService
		/// </summary>
		[BindingAction("HelpAction")]
		public override void HelpAction()
		{
			// Help follows the active wizard page, not the wizard view itself. Throws if the view
			// is not an IBaseWizardView.
			if ((WizardView.WizardWorkspace.ActiveSmartPart != null) && (HelpProviderService != null))
			{
				HelpProviderService.CallHelp(WizardView.WizardWorkspace.ActiveSmartPart.GetType().FullName);
			}
		}

		#region ClosePresenter
		/// <summary>
		/// Called when the Presenter should close itself
		/// </summary>
		[BindingAction("ClosePresenter")]
		public override void ClosePresenter()
		{
			// Every page is closed and its binding component disposed before the base unhooks this
			// presenter's handlers. The cast throws if a page is not an IView.
			foreach (IView view in WizardView.WizardWorkspace.SmartParts)
			{
				view.DataBindingComponent.RunAction("ClosePresenter");
				view.DataBindingComponent.Dispose();
			}
			base.ClosePresenter();
		}
		#endregion

	}

	#endregion

	#region class PairValueDictionary<Tkey, V1, V2> : Dictionary<Tkey, PairValues<V1, V2>>
	/// <summary>
	/// Dictionary for use as Binding Source
	/// </summary>
	/// <typeparam name="Tkey">Key type</typeparam>
	/// <typeparam name="V1">Value Type 1</typeparam>
	/// <typeparam name="V2">Value Type 2</typeparam>
	[Serializable]
	public class PairValueDictionary<Tkey, V1, V2> : Dictionary<Tkey, PairValues<V1, V2>>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PairValueDictionary<Tkey, V1, V2>"/> class.
		/// </summary>
		public PairValueDictionary() : base()
		{
		}

		/// <summary>
		/// Initializes a PairValueDictionary that is empty, has the default initial capacity, and uses the default equality comparer for the key type.
		/// </summary>
		/// <param name="info">A <see cref="System.Runtime.Serialization.SerializationInfo"/> object that contains the information required to serialize the PairValueDictionary.</param>
		/// <param name="context">A <see cref="System.Runtime.Serialization.StreamingContext"/> structure that contains the source and destination of the serialized stream associated with the PairValueDictionary.</param>
		protected PairValueDictionary(
			System.Runtime.Serialization.SerializationInfo info, 
			System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{
		}

		/// <summary>
		/// Adds an element with the specified key, first value and second value to the PairValueDictionary.
		/// </summary>
		/// <param name="key">key of the element to add</param>
		/// <param name="value1">first value of the element to add</param>
		/// <param name="value2">second value of the element to add</param>
		public void Add(Tkey key, V1 value1, V2 value2)
		{
			// Wraps both values into one entry and throws on a duplicate key, like Dictionary.Add.
			this.Add(key, new PairValues<V1, V2>(value1, value2));
		}
	}
	#endregion

	#region class PairValues<V1, V2>
	/// <summary>
	/// Has two values
	/// </summary>
	/// <typeparam name="V1">type of the value1 property</typeparam>
	/// <typeparam name="V2">type of the value2 property</typeparam>
	public class PairValues<V1, V2>
	{
		#region Fields
		private V1 _value1;
		private V2 _value2;
		#endregion

		#region Properties
		/// <summary>
		/// gets value1
		/// </summary>
		public V1 Value1
		{
			get
			{
				return _value1;
			}
		}

		/// <summary>
		/// gets value2
		/// </summary>
		public V2 Value2
		{
			get
			{
				return _value2;
			}
		}
		#endregion

		#region method

		/// <summary>
		/// Initializes a new instance of the <see cref="PairValues<V1, V2>"/> class.s
		/// </summary>
		/// <param name="v1">first value</param>
		/// <param name="v2">second value</param>
		public PairValues(V1 v1, V2 v2)
		{
			_value1 = v1;
			_value2 = v2;
		}
		#endregion
	}
	#endregion

	#region [AttributeUsage(AttributeTargets.Property)] class PropertyReplacementAttribute : System.Attribute
	/// <summary>
	/// Defines the Replacement of a propertypath (e.g. CreationTime.BaseDate) with a new propertyname (e.g. BaseDate)
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
	public sealed class PropertyReplacementAttribute : System.Attribute
	{
		private string _originalPropertyPathStartsWith;
		private int _segCountFromBackOfOriginalPropertyPathStartsWithToReplace;

		/// <summary>
		/// originalPropertyPathStartsWith begins with the binding name.
		/// e.g. Current.CreationTime.BaseDate for CreationTime.BaseDate in the binding Current
		/// </summary>
		public string OriginalPropertyPathStartsWith
		{
			get
			{
				return this._originalPropertyPathStartsWith;
			}
		}

		/// <summary>
		/// counts the number of propertyname segs from back of OriginalPropertyPath1. 
		/// e.g. 2 for CreationTime.BaseDate
		/// </summary>
		public int SegCountFromBackOfOriginalPropertyPathStartsWithToReplace
		{
			get
			{
				return this._segCountFromBackOfOriginalPropertyPathStartsWithToReplace;
			}
		}

		/// <summary>
		/// Defines the Replacement of a propertypath (e.g. CreationTime.BaseDate) with a new propertyname (e.g. BaseDate) in a construction like PropertyRelation:
		/// PropertyRelations.Add ("Aktualisierung", "Datum", new PropertyReplacementAttribute("Current.CreationTime.BaseDate", 2));
		/// </summary>
		public PropertyReplacementAttribute()
		{
			_originalPropertyPathStartsWith = string.Empty;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyReplacementAttribute"/> class.
		/// </summary>
		/// <param name="originalPropertyPathStartsWith">originalPropertyPathStartsWith begins with the binding name. e.g. Current.CreationTime.BaseDate for CreationTime.BaseDate in the binding Current</param>
		/// <param name="segCountFromBackOfOriginalPropertyPathStartsWithToReplace">counts the number of propertyname segs from back of OriginalPropertyPath1. e.g. 2 for CreationTime.BaseDate</param>
		public PropertyReplacementAttribute(string originalPropertyPathStartsWith, int segCountFromBackOfOriginalPropertyPathStartsWithToReplace)
		{
			_originalPropertyPathStartsWith = originalPropertyPathStartsWith;
			_segCountFromBackOfOriginalPropertyPathStartsWithToReplace = segCountFromBackOfOriginalPropertyPathStartsWithToReplace;
		}

	} // class PropertyReplacementAttribute : System.Attribute
	#endregion
}
