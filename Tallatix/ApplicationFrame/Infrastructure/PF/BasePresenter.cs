using Valvavel.Core.Presentation.UniversalDataBinding;
using Tallatix.ApplicationFrame.CompositeUI;
using Tallatix.ApplicationFrame.CompositeUI.EventBroker;
using Tallatix.ApplicationFrame.CompositeUI.SmartParts;
using Tallatix.ApplicationFrame.CompositeUI.SmartPartView;
using Tallatix.ApplicationFrame.Modules.HelpProvider.Services;
using Tallatix.BusinessComponents.Core.Objects;
using Tallatix.ApplicationFrame.ObjectBuilder;
using Tallatix.ApplicationFrame.Infrastructure.Services;
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
namespace Tallatix.ApplicationFrame.Infrastructure.PF
{
    /// <summary>
/// Zentrale Presenter-Klasse. Alle anderen Presenter leiten sich davon ab.
/// </summary>
	public class BasePresenter : PresenterBase, IPresenterEx, CompositeUI.SmartParts.IPresenter, ISmartPartInfoProvider, IModel, IDataErrorInfo, INotifyPropertyChanged, IBuilderAware, IStateChangedNotification, ISmartPartDependencyChangedNotification
	{
		private SmartPartDependencies _SmartPartDependencies;
		private IWorkspacePresenter _workspacePresenter;
		private string _id;

		private PropertyInfoCollection _smartPartDependingProperties;

		private static Dictionary<string, bool> _smartPartDependenciesAlreadyFired;

		private bool _smartPartDependenciesChanging = false;

		private static Dictionary<string, bool> _statesAlreadyFired;

		private PropertyInfoCollection _stateDependingProperties;

		private bool _changingFromInside = false;
		private string _changedPropertyName = "";

		private ISmartPartViewEx _view;

		private IHelpProviderService _helpProviderService;

		/// <summary>
		/// Implements Error-Property of IDataErrorInfo
		/// </summary>
		private string _error;

		private PairValueDictionary<string, int, string> _propertyReplacements;

		internal IModel _model;

		protected BasePresenter()
		{
			// Provisional identifier so the instance has an Id before the object builder assigns
			// the real one in OnBuiltUp.
			this._id = Guid.NewGuid().ToString();
			// These guard dictionaries are static, so they are shared by every presenter, and each
			// new presenter replaces them.
			_statesAlreadyFired = new Dictionary<string, bool>();
			_smartPartDependenciesAlreadyFired = new Dictionary<string, bool>();
			_model = new DefaultModelBaseEx();
			_stateDependingProperties = new PropertyInfoCollection();
			_smartPartDependingProperties = new PropertyInfoCollection();
			_propertyReplacements = new PairValueDictionary<string, int, string>();
			// Runs in the base constructor through GetType(), so the attributed properties of the
			// derived class are collected before its own constructor body runs.
			this.MapProperties();
			this.OnStateDependencyPropertiesInitialized();
		}

		~BasePresenter()
		{
			Dispose(false);
		}

		/// <summary>
		/// Collects public properties marked with StateDependency or SmartPartDependency. Each
		/// attribute key and each property name may appear only once, because
		/// PropertyInfoCollection.Add throws on a duplicate key.
		/// </summary>
		private void MapProperties()
		{
			Type t = this.GetType();

			foreach (PropertyInfo info in t.GetProperties())
			{
				foreach (Attribute attribute in Attribute.GetCustomAttributes(info))
				{
					StateDependencyAttribute stateAttribute = attribute as StateDependencyAttribute;
					if (stateAttribute != null)
					{
						_stateDependingProperties.Add(info, stateAttribute.Id);
					}
					SmartPartDependencyAttribute smartPartAttribute = attribute as SmartPartDependencyAttribute;
					if (smartPartAttribute != null)
					{
						_smartPartDependingProperties.Add(info, smartPartAttribute.StateKey);
					}
				}
			}
		}

		/// <summary>
		/// Must detach the same two handlers that Attach added. Otherwise the workspace keeps this
		/// presenter reachable and keeps calling into it.
		/// </summary>
		protected virtual void RemoveWorkspaceEventHandlers()
		{
			if (this._workspacePresenter != null)
			{
				((IWorkspace)this._workspacePresenter).SmartPartClosing -= new System.EventHandler<Tallatix.ApplicationFrame.CompositeUI.SmartParts.WorkspaceCancelEventArgs>(this.SmartPartClosingEventHandler);
				((IWorkspace)this._workspacePresenter).SmartPartActivated -= new System.EventHandler<Tallatix.ApplicationFrame.CompositeUI.SmartParts.WorkspaceEventArgs>(this.SmartPartActivatedEventHandler);
			}
		}

		#region IStateChangedNotification (Implementierung)

		[SmartPartDependenciesListDependency()]
		public SmartPartDependencies SmartPartDependencies
		{
			get { return _SmartPartDependencies; }
			set { _SmartPartDependencies=value; }
		}

		public string Id
		{
			get { return _id; }
		}

		protected override void CloseView()
		{
			base.CloseView();

			// Disposes the view's binding component and closes the part only when attached to a
			// workspace. A detached presenter only runs the base close.
			if (this._workspacePresenter != null)
			{
				View.DataBindingComponent.Dispose();
				((IWorkspace)this._workspacePresenter).Close(this);
			}
		}

		public override void OnViewReady()
		{
		}

		/// <summary>
		/// Feuert, wenn dieses Smart part im Workspace aktiviert wurde
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void SmartPartActivatedEventHandler(object sender, WorkspaceEventArgs e)
		{
			// The workspace raises this for every smart part it hosts, so only events about this
			// presenter are passed on.
			if (e.SmartPart == this)
			{
				SmartPartActivated(sender, e);
			}
		}

		/// <summary>
		/// Ereignis wird ausgeloest, wenn dieses Smart Part im Workspace aktiviert wurde
		/// Einbaurecht fuer Ableitungen
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected virtual void SmartPartActivated(object sender, WorkspaceEventArgs e)
		{ }

		void SmartPartClosingEventHandler(object sender, WorkspaceCancelEventArgs e)
		{
			if (e.SmartPart == this)
			{
				SmartPartClosing(sender, e);
			}
		}

		protected virtual void SmartPartClosing(object sender, WorkspaceCancelEventArgs e)
		{
		}

		[BindingAction("ClosePresenter")]
		/// <summary>
		/// Implementierung von BindingAction ClosePresenter
		/// </summary>
		public override void ClosePresenter()
		{
			// Only unhooks the workspace events. Closing the view itself is left to CloseView.
			RemoveWorkspaceEventHandlers();
		}
		#endregion

		#region ISmartPartDependencyChangedNotification (Definition)

		[EventPublication("SmartPartDependencyChanged", PublicationScope.WorkItem)]
		/// <summary>
		/// Ereignis, das ausgeloest wird, wenn sich eine Eigenschaft aendert, die als
		/// <see cref="SmartPartDependencyAttribute">SmartPartDependencyAttribute</see> markiert wurde
		/// <para>Dieses Modul ist als Consumer konzipiert, nur Ableitungen sind als Producer zu verwenden</para>
		/// </summary>
		public event System.EventHandler<SmartPartDependencyChangedEventArgs> SmartPartDependencyChanged;

		/// <summary>
		/// Publishes the value of a SmartPartDependency property. A per-name flag blocks re-entry
		/// while handlers run, and the finally block always clears it, even when a handler throws.
		/// </summary>
		protected virtual void FireSmartPartDependenciesChanged(string propertyName)
		{
			if (!_smartPartDependenciesAlreadyFired.ContainsKey(propertyName) || !(_smartPartDependenciesAlreadyFired[propertyName]))
			{
				_smartPartDependenciesAlreadyFired[propertyName] = true;
				try
				{
					if (_smartPartDependingProperties.ContainsPropName(propertyName))
					{
						// Tells OnSmartPartDependenciesChanged to ignore dependency changes that
						// arrive while this presenter is publishing its own.
						_smartPartDependenciesChanging = true;
						try
						{
							PropertyInfo property = _smartPartDependingProperties.GetByPropName(propertyName);
							object value = property.GetValue((object)this, null);
							//firing SmartPartStateChanged() with args of actual property
							if (SmartPartDependencyChanged != null)
							{
								SmartPartDependencyChanged((object)this, new SmartPartDependencyChangedEventArgs(this.Id, propertyName, value));
							}
						}
						catch
						{
							throw;
						}
						finally
						{
							_smartPartDependenciesChanging = false;
						}
					}
				}
				catch
				{
					throw;
				}
				finally
				{
					_smartPartDependenciesAlreadyFired[propertyName] = false;
				}
			}
		}

		/// <summary>
		/// <para>Dieses Modul ist Consumer, aus diesem Grund hat es nichts mit dem Feuern des Ereignisses zu tun</para>
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		[SmartPartDependenciesChanged(EventTopicNames.SmartPartDependencyChanged, ThreadOption.Caller)]
		public void OnSmartPartDependenciesChanged(object sender, SmartPartDependenciesChangedEventArgs e)
		{
			// Applies an incoming dependency only when it targets this presenter's Id and a
			// property is mapped to the key. Setting the property runs its setter and may publish
			// again.
			if (!_smartPartDependenciesChanging && _smartPartDependingProperties.ContainsAttrName(e.Key) && e.Value.IsForSmartPartId(Id))
			{
				PropertyInfo property = _smartPartDependingProperties.GetByAttrName(e.Key);
				property.SetValue(this, e.Value.Value, null);
			}
		}
		#endregion

		#region IStateChangedNotification (Implementierung)

		[StateChanged(EventTopicNames.StateChanged, ThreadOption.Caller)]
		/// <summary>
		/// <para>Dieses Modul ist Consumer, aus diesem Grund hat es nichts mit dem Feuern des Ereignisses zu tun</para>
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void StateChangedNotification(object sender, StateChangedEventArgs e)
		{
			// While this presenter publishes a state key, the echo of that same key is ignored.
			// Other keys are still applied.
			if ((_changingFromInside && !_changedPropertyName.Equals(e.Key)) || (!_changingFromInside))
			{
				// Uses reference inequality on object, so boxed values that are equal but are
				// separate boxes still count as a change.
				if (e.NewValue != e.OldValue && _stateDependingProperties.ContainsAttrName(e.Key))
				{                    
					PropertyInfo property = _stateDependingProperties.GetByAttrName(e.Key);
					property.SetValue(this, e.NewValue, null);
				}
			}
		}
		#endregion

		#region IStateChangedNotification (Definition)

		[EventPublication("StateChanged", PublicationScope.WorkItem)]
		/// <summary>
		/// Ereignis, das ausgeloest wird, wenn sich eine Eigenschaft aendert, die als
		/// <see cref="StateDependencyAttribute">StateDependencyAttribute</see> markiert wurde
		/// <para>Dieses Modul ist als Producer konzipiert, nur Ableitungen sind als Consumer zu verwenden</para>
		/// </summary>
		public event System.EventHandler<StateChangedEventArgs> StateChanged;

		protected virtual void OnStateDependencyPropertiesInitialized()
		{
		}

		/// <summary>
		/// Publishes the current value of a StateDependency property under its property name. The
		/// re-entry guard works like FireSmartPartDependenciesChanged, so a handler that sets the
		/// same property again does not publish it recursively.
		/// </summary>
		protected virtual void FireStateChanged(string propertyName)
		{
			if (!_statesAlreadyFired.ContainsKey(propertyName) || !(_statesAlreadyFired[propertyName]))
			{
				_statesAlreadyFired[propertyName] = true;
				try
				{
					if (_stateDependingProperties.ContainsPropName(propertyName))
					{
						_changingFromInside = true;
						_changedPropertyName = propertyName;
						try
						{
							PropertyInfo property = _stateDependingProperties.GetByPropName(propertyName);
							//firing StateChanged() with args of actual property
							if (StateChanged != null)
							{
								StateChanged((object)this, new StateChangedEventArgs(propertyName, property.GetValue(this, null)));
							}
						}
						catch
						{
							throw;
						}
						finally
						{
							_changingFromInside = false;
						}
					}
				}
				catch
				{
					throw;
				}
				finally
				{
					_statesAlreadyFired[propertyName] = false;                    
				}
			}
		}
		#endregion

		#region IDataErrorInfo (Implementierung)

		public string Error
		{
			get { return _error; }
			set { _error = value; }
		}

		/// <summary>
		/// Per-column validation always reports no error here.
		/// </summary>
		public string this[string columnName] => "";

		#endregion

		/// <summary>
		/// Order matters: ordinary binding notification first, then the state topic, then the smart
		/// part dependency topic. Each runs only for properties mapped by MapProperties.
		/// </summary>
		public override void FirePropertyChanged(string propertyName)
		{
			base.FirePropertyChanged(propertyName);
			this.FireStateChanged(propertyName);
			this.FireSmartPartDependenciesChanged(propertyName);
		}

		/// <param name="smartPartInfoType">
		/// Type-Instanz entsprechend der verwendeten Implementation des <see cref="ISmartPartInfo"/>-Interfaces
		/// </param>
		public virtual ISmartPartInfo GetSmartPartInfo(Type smartPartInfoType)
		{
			// The type needs a public parameterless constructor, or Activator throws.
			ISmartPartInfo smartPartInfo = (ISmartPartInfo)Activator.CreateInstance(smartPartInfoType);
			return smartPartInfo;
		}

		#region ISmartPartEx Members
		ISmartPartView CompositeUI.SmartParts.IPresenter.View
		{
			get { return _view; }
			// Goes through the typed setter below, so a view not implementing ISmartPartViewEx
			// ends up as null.
			set { ((IPresenterEx)this).View = value as ISmartPartViewEx; }
		}
		#endregion

		#region IPresenter Members
		public void Attach(IWorkspacePresenter workspacePresenter)
		{
			this._workspacePresenter = workspacePresenter;

			if (this._workspacePresenter != null)
			{
				((IWorkspace)this._workspacePresenter).SmartPartClosing += new System.EventHandler<WorkspaceCancelEventArgs>(this.SmartPartClosingEventHandler);
				((IWorkspace)this._workspacePresenter).SmartPartActivated += new System.EventHandler<WorkspaceEventArgs>(this.SmartPartActivatedEventHandler);
			}
		}

		public IWorkspacePresenter WorkspacePresenter
		{
			get { return this._workspacePresenter; }
		}

		#endregion

		public virtual void AfterDependenciesInjection()
		{
		}

		public virtual bool HasPlausiError { get { return false; } }

		public ISmartPartViewEx View { 
			set
            {                
			    _view = value;
				if (value != null)
				{
					base.View = _view;
					// Links both ways, so the view can call back into this presenter.
					_view.Presenter = this; // Mutual dependency: View -| >Presenter and Presenter -| > View
				}
			}
			get { return _view; }
		}

		[ServiceDependency]
		public IHelpProviderService HelpProviderService
		{
			set
			{
				_helpProviderService = value;
			}
			get { return _helpProviderService; }
		}

		[BindingAction("HelpAction")]
		public virtual void HelpAction()
		{
			// Does nothing when no help service was injected. The view's full type name is the
			// help key.
			if (_helpProviderService != null)
			{
				((IHelpProviderService)HelpProviderService).CallHelp(View.GetType().FullName);
			}
		}

		public PairValueDictionary<string, int, string> PropertyReplacements { get { return _propertyReplacements; } }

		protected void VerifyPropertyExists(string propertyName)
		{
			PropertyInfo pi = this.GetType().GetProperty(propertyName);
			if (pi == null)
			{
				throw new InvalidOperationException("Property Name " + propertyName + " not found");
			}
		}

		/// <summary>
		/// Constant marker for a focus property that cannot be determined.
		/// </summary>
		public static string FocusPropertyNameUnknownValue { get { return "unknown"; } }
		
		#region protected-methods
		/// <summary>
		/// Tries to find a property of a business object, which has the flag that it's holding a plausi error
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="clearWhenFound"></param>
		/// <returns></returns>
		private static bool FindPlausiErrorByObject(object obj, bool clearWhenFound, out string propertyPath, out int[] indexArray, out RuleSeverity severity)
		{
			propertyPath = "";
			indexArray = null;
			severity = default(RuleSeverity);
			if(obj == null)
				return false;
			IBusinessObject busObj = obj as IBusinessObject;
			if (busObj != null && !string.IsNullOrEmpty(busObj.FocusPropertyPath))
			{
				propertyPath = busObj.FocusPropertyPath;
				severity = busObj.FocusSeverity;
				// Clearing consumes the mark, so the next search moves on to the next error.
				if (clearWhenFound)
					busObj.FocusPropertyPath = "";
				return true;
			}
			// An IList is walked only by index. Its own properties are not inspected.
			IList list = obj as IList;
			if (list != null)
			{
				for (int i = 0; i < list.Count; i++)
				{
					object obj2 = list[i];
					string propPath;
					int[] indexArr;
					bool ret = FindPlausiErrorByObject(obj2, clearWhenFound, out propPath, out indexArr, out severity);
					if (ret)
					{
						propertyPath = propPath;
						// append index to index-array
						int newEntries = 0;
						if (indexArr != null)
							newEntries = indexArr.Length;
						indexArray = new int[1 + newEntries];
						indexArray[0] = i;
						for(int j = 0; j < newEntries; j++)
							indexArray[1+j] = indexArr[j];
						
						return true;
					}
				}				
			}
			else
			{
				Type t = obj.GetType();
				PropertyInfo[] props = t.GetProperties(BindingFlags.Public | BindingFlags.Instance);
				foreach (PropertyInfo prop in props)
				{
					// These properties are skipped: Parent so the walk only descends, and the
					// other two because they are error bookkeeping and not child objects.
					if (prop.Name == "Parent")
						continue;
					if (prop.Name == "HasPlausiError")
						continue;
					if (prop.Name == "BrokenRulesCollection")
						continue;
					object propVal = null;
					bool failed = false;
					try
					{
						propVal = prop.GetValue(obj, null);
					}
					catch (Exception)
					{
						// A getter that throws is treated as having no child and does not stop the
						// search.
						failed = true;
					}
					if (failed)
						continue;
					// Only business objects and collections are descended into. Other values are
					// never searched.
					if (propVal is IBusinessObject || propVal is IBusinessCollection)
					{
						string propPath2;
						int[] indexArr;
						bool ret = FindPlausiErrorByObject(propVal, clearWhenFound, out propPath2, out indexArr, out severity);
						if (ret)
						{
							propertyPath = prop.Name + "." + propPath2;
							indexArray = indexArr;
							return true;
						}
					}
				}
			}
			return false;
		}

		private IBindingDictionary GetBindingDictionaryFromView()
		{
			if (View == null)
				throw new InvalidOperationException("No View set");
			DataBindingComponent bc = View.DataBindingComponent;
			if (bc == null)
				throw new InvalidOperationException("No DataBindingComponent in View set");
			if (bc.BindingDictionary == null)
				throw new InvalidOperationException("DataBindingComponent has no BindingDictionary");
			return bc.BindingDictionary;
		}

		/// <param name="propertyNames">Names of properties. 
		/// Passing null will cause scanning all properties of given object. The first property
		/// having flag "Plausi" will returned in the out-property. </param>
		/// <exception cref="System.ArgumentNullException">if bindingName is null</exception>
		/// <exception cref="System.InvalidOperationException">if the given binding is not defined in the
		/// view's <see cref="BindingDictionary"/> (there might be not assigned a view or the model in general)
		/// or if missing an BindingDictionary in the view's DataBindingComponent or
		/// if a property that is not found in propertyNames</exception>
		/// <returns>true, if a property with plausi error was found, else false</returns>
		private bool FindPlausiError(string bindingName, string[] propertyNames, bool clearWhenFound, out string propertyPath, out int[] indexArray, out RuleSeverity severity)
		{
			bool result = false;
			propertyPath = string.Empty;
			indexArray = null;
			severity = default(RuleSeverity);
			if (bindingName == null)
				throw new ArgumentNullException("bindingName");
			// An empty array is refused. Null, not an empty array, means scan the whole binding
			// source.
			if (propertyNames != null && propertyNames.Length < 1)
				throw new InvalidOperationException("empty propertyNames array obtained");
			bindingName = bindingName.Trim();
			IBindingDictionary dict = GetBindingDictionaryFromView();
			IBinding binding;
			if(!dict.TryGetValue(bindingName, out binding))
				throw new InvalidOperationException("BindingDictionary has no item with key " + bindingName);
			object baseObj = binding.Source;
			// A binding with a null source reports no error and does not throw.
			if(baseObj != null)// found Binding
			{
				if (propertyNames == null)
				{
					object modelObj = baseObj;
					result = FindPlausiErrorByObject(modelObj, clearWhenFound, out propertyPath, out indexArray, out severity);
				}
				else
				{
					foreach (string origPropertyName in propertyNames)
					{
						string propertyName = origPropertyName.Trim();
						PropertyInfo pi = baseObj.GetType().GetProperty(propertyName);
						if (pi == null)
						{
							// Every listed name must exist on the source type. The names are
							// checked in order until the first hit.
							throw new InvalidOperationException("Property " + propertyName + " not found");
						}
						object propertyValue = pi.GetValue(baseObj, null);
						result = FindPlausiErrorByObject(propertyValue, clearWhenFound, out propertyPath, out indexArray, out severity);
						if (result)
						{
							propertyPath = propertyName + "." + propertyPath;
							break;
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Sets focus in view according to formerly defined plausi-check of business object.
		/// </summary>
		/// <param name="bindingName">Identifier for retrieving by call of <see cref="GetBindingDictionaryFromView"/></param>
		/// <param name="propertyNames">Names of the properties to check; null checks all properties of the binding source</param>
		/// <param name="clearWhenFound">if true, former plausi error will be cleared</param>
		protected void SetFocusAccordingPlausi(string bindingName, string[] propertyNames, bool clearWhenFound)
		{
			string propPath;
			int[] indexArr;
			RuleSeverity severity;
			bool result = FindPlausiError(bindingName, propertyNames, clearWhenFound, out propPath, out indexArr, out severity);
			if (result)
			{
				propPath = ApplyReplacements(bindingName, propPath);
				SetFocus(bindingName, propPath, indexArr, severity);
			}
		}

		protected void SetFocusAccordingPlausi(string bindingName, string[] propertyNames)
		{
			bool clearWhenFound = true;
			SetFocusAccordingPlausi(bindingName, propertyNames, clearWhenFound);
		}

		/// <summary>
		/// Sets focus in view according to formerly defined plausi-check of business object.
		/// </summary>
		/// <param name="bindingName">Identifier for retrieving by call of <see cref="GetBindingDictionaryFromView"/></param>
		/// <param name="propertyNamesCommaSeparated">Names of properties, separated by comma. 
		/// "*" will cause scanning all properties of given bindings's modelObj</param>
		/// <param name="clearWhenFound">if true, former plausi error will be cleared</param>
		protected void SetFocusAccordingPlausi(string bindingName, string propertyNamesCommaSeparated, bool clearWhenFound)
		{
			string[] propertyNames = null;
			if (propertyNamesCommaSeparated == null)
				throw new ArgumentNullException("propertyNamesCommaSeparated");
			else
			{
				// "*" means scan all properties. Otherwise names are split on commas, and each
				// name is trimmed later.
				if(propertyNamesCommaSeparated != "*")
					propertyNames = propertyNamesCommaSeparated.Split(',');
			}
			SetFocusAccordingPlausi(bindingName, propertyNames, clearWhenFound);
		}

		protected void SetFocusAccordingPlausi(string bindingName, string propertyNamesCommaSeparated)
		{
			bool clearWhenFound = true;
			SetFocusAccordingPlausi(bindingName, propertyNamesCommaSeparated, clearWhenFound);
		}
        
		private bool FindPlausiError(bool clearWhenFound, out string bindingName, out string propertyPath, out int[] indexArray, out RuleSeverity severity)
		{
			bool result = false;
			bindingName = string.Empty;
			propertyPath = string.Empty;
			indexArray = null;
			severity = default(RuleSeverity);
			IBindingDictionary dict = GetBindingDictionaryFromView();
			// Stops at the first binding in dictionary order whose source holds an error.
			foreach (KeyValuePair<string, IBinding> kvp in dict)
			{
				IBinding binding = kvp.Value;
				object bindingSource = binding.Source;
				if (bindingSource != null)
				{
					result = FindPlausiErrorByObject(bindingSource, clearWhenFound, out propertyPath, out indexArray, out severity);
					if (result)
					{
						bindingName = kvp.Key;
						break;
					}
				}
			}
			return result;
		}

		protected virtual void SetFocusAccordingPlausi(bool portraySeverity, bool clearWhenFound)
		{
			bool result = FindPlausiError(clearWhenFound, out var bindingName, out string propPath, out int[] indexArr, out var severity);
			if (result)
			{
				propPath = ApplyReplacements(bindingName, propPath);
				RuleSeverity? p1 = severity;
				// Passing null leaves the focused control without severity styling.
				if (!portraySeverity)
				{
					p1 = null;
				}
				SetFocus(bindingName, propPath, indexArr, p1);
			}
		}

		protected virtual void SetFocusAccordingPlausi(bool clearWhenFound)
		{
			bool result = FindPlausiError(clearWhenFound, out var bindingName, out string propPath, out int[] indexArr, out var severity);
			if (result)
			{
				propPath = ApplyReplacements(bindingName, propPath);
				SetFocus(bindingName, propPath, indexArr, severity);
			}
		}

		/// <summary>
		/// In derivations this method may be overriden and as an additional action the severity may be determined
		/// </summary>
		protected virtual void SetFocusAccordingPlausi()
		{
			bool clearWhenFound = true;
			SetFocusAccordingPlausi(clearWhenFound);
		}

		#endregion

		protected bool HasPlausiErrorInternal(string bindingName, string[] propertyNames)
		{
			// Passes false for clearWhenFound, so checking never consumes the error mark.
			bool severe = false;
			string propPath;
			int[] indexArr;
			RuleSeverity severity;
			bool result = FindPlausiError(bindingName, propertyNames, severe, out propPath, out indexArr, out severity);
			if (result)
			{
				propPath = ApplyReplacements(bindingName, propPath);
				bool res = IsSetFocusPossible(bindingName, propPath, indexArr);
				return res;
			}
			return false;
		}

		protected bool HasPlausiErrorInternal(string bindingName, string propertyNamesCommaSeparated)
		{
			string[] propertyNames = null;
			if (propertyNamesCommaSeparated == null)
				throw new ArgumentNullException("propertyNamesCommaSeparated");
			else
			{
				if (propertyNamesCommaSeparated != "*")
					propertyNames = propertyNamesCommaSeparated.Split(',');
			}
			bool res = HasPlausiErrorInternal(bindingName, propertyNames);
			return res;
		}

		protected bool HasPlausiErrorInternal()
		{
			bool severe = false;
			string bindingName;
			string propPath;
			int[] indexArr;
			RuleSeverity severity;
			bool result = FindPlausiError(severe, out bindingName, out propPath, out indexArr, out severity);
			if (result)
			{
				propPath = ApplyReplacements(bindingName, propPath);
				bool res = IsSetFocusPossible(bindingName, propPath, indexArr);
				return res;
			}
			return false;
		}

		/// <summary>
		/// May be overriden by subclass to determine if the given property is allowed to get the focus
		/// </summary>
		/// <param name="bindingName"></param>
		/// <param name="propertyPath"></param>
		/// <param name="indexArray"></param>
		/// <returns></returns>
		protected virtual bool IsSetFocusPossible(string bindingName, string propertyPath, int[] indexArray)
		{
			bool ret = View.IsSetFocusPossible(bindingName, propertyPath, indexArray);
			return ret;
		}

		/// <summary>
		/// Rewrites the segment at the end of a registered key prefix. Example: key "Current.Items"
		/// with (1, "X") and path "Items.Name" on binding "Current" gives "Current.X.Name", and
		/// "X.Name" is returned. Only the first matching key in enumeration order is applied.
		/// </summary>
		private string ApplyReplacements(string bindingName, string propertyPath)
		{
			string fullPath = propertyPath;
			if (!string.IsNullOrEmpty(propertyPath))
			{
				string fullPathWithProps = bindingName + "." + propertyPath;
				foreach (KeyValuePair<string, PairValues<int, string>> kvp in this.PropertyReplacements)
				{
					string props = kvp.Key;
					string[] arr = props.Split('.');
					// Plain string prefix test, so the key "Current.It" would also match
					// "Current.Items".
					if (!fullPathWithProps.StartsWith(props))
						continue;
					string fullPathWithReplacements = string.Empty;
					int segCountFromBack = kvp.Value.Value1;
					string replacedSeg = kvp.Value.Value2;
					string[] arr2 = fullPathWithProps.Split('.');
					int segCount = arr.Length - 1; // decrement by 1 cause of starting index 0
					int lastReplSegIndex = segCount - segCountFromBack + 1; // increment, because given value should start with 1. segment - whereas index would point on 2. segment.
					bool replacingStarted = false;
					// The count must leave the binding name segment untouched.
					if (segCountFromBack >= arr2.Length)
						throw new InvalidOperationException("segCountFromBack must not include the bindingName");
					// replacing start
					for (int i = 0; i < arr2.Length; i++)
					{
						if (i == lastReplSegIndex)
						{
							replacingStarted = true;
							if (!string.IsNullOrEmpty(fullPathWithReplacements))
								fullPathWithReplacements += ".";
							fullPathWithReplacements += replacedSeg;
						}
						if(!replacingStarted)
						{
							if (!string.IsNullOrEmpty(fullPathWithReplacements))
								fullPathWithReplacements += ".";
							fullPathWithReplacements += arr2[i];
						}
						if (i == segCount)
							replacingStarted = false;
					}
					// replacing end
					if (!fullPathWithReplacements.StartsWith(bindingName + "."))
						throw new InvalidOperationException("fullPathWithReplacements doesn't start with bindingName");
					fullPath = fullPathWithReplacements.Substring(bindingName.Length + 1);
					break;
				}
			}
			return fullPath;
		}

		/// <summary>
		/// Sets focus according to plausi-code.
		/// </summary>
		/// <param name="bindingName">Identifier for retrieving by call of <see cref="GetBindingDictionaryFromView"/></param>
		/// <param name="severity">if different to null than focussed control will be portrayed according to severity</param>
		/// <param name="propertyPath"></param>
		public virtual bool SetFocus(string bindingName, string propertyPath, int[] indexArray, RuleSeverity? severity)
		{
			// Returns false when no view is attached.
			bool result = false;
			if (View != null)
			{
				result = View.SetFocus(bindingName, propertyPath, indexArray, severity);
			}
			return result;
		}

		[StateDependency("ReturnStringValue")]
		public string ReturnStringValue
		{
			set
			{
				_returnStringValue = value;
				FirePropertyChanged("ReturnStringValue");
			}
			get { return _returnStringValue; }
		}

		[StateDependency("ReturnInt32Value")]
		public int ReturnInt32Value
		{
			set
			{
				_returnInt32Value = value;
				FirePropertyChanged("ReturnInt32Value");
			}
			get { return _returnInt32Value; }
		}

		private int _returnInt32Value;
		private string _returnStringValue;

		#region IBuilderAware Members
		
		public void OnBuiltUp(string id)
		{
			// The builder's id replaces the provisional GUID before derived setup runs.
			_id = id;
			this.AfterDependenciesInjection();
		}

		/// <summary>
		/// This method is part of <see cref="IBuilderAware">IBuilderAware</see> and
		/// must not be used for removing event handlers.
		/// </summary>
		public void OnTearingDown()
		{
			// do not remove event handlers here!
		}
		#endregion

		#region Delegates
		private delegate void ActionDelegate();
		#endregion
    }

    /// <summary>
    /// Two lookups for the same properties: one by attribute key, used for incoming events, and one
    /// by property name, used for outgoing events.
    /// </summary>
    internal class PropertyInfoCollection
	{
		private Dictionary<string, PropertyInfo> _searchablePropName;
		private Dictionary<string, PropertyInfo> _searchableAttrName;

		public bool ContainsPropName(string propName)
		{
			return _searchablePropName.ContainsKey(propName);
		}

		public bool ContainsAttrName(string attrName)
		{
			return _searchableAttrName.ContainsKey(attrName);
		}

		/// <summary>
		/// Throws on a duplicate attribute key or property name. When the second Add throws, the
		/// first entry has already been added.
		/// </summary>
		public void Add(PropertyInfo propertyInfo, string attributeName)
		{
			_searchableAttrName.Add(attributeName, propertyInfo);
			_searchablePropName.Add(propertyInfo.Name, propertyInfo);
		}

		public PropertyInfo GetByPropName(string propName)
		{
			return _searchablePropName[propName];
		}

		public PropertyInfo GetByAttrName(string attrName)
		{
			return _searchableAttrName[attrName];
		}

		public PropertyInfoCollection()
		{
			_searchablePropName = new Dictionary<string, PropertyInfo>();
			_searchableAttrName = new Dictionary<string, PropertyInfo>();
		}
	}
}
