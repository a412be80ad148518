namespace MyServiceDynamicService {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    using LogicBase.Core;
    using System.Reflection;
    using System.Data;
    using LogicBase.Core.Process;
    using LogicBase.Framework;
    using System.Xml.Schema;
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="MyServiceSoap", Namespace="www.altiris.com")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("LogicBase.Tool.Generator", "7.1.0.0")]
    public class MyService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public MyService() {
            this.Url = "http://workflow-server.example/email_modul_2/MyService.asmx";
        }

		[LogTraceExtension()]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("www.altiris.com/Execute", RequestNamespace="www.altiris.com", ResponseNamespace="www.altiris.com", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string Execute(string v_betreff) {
            object[] results = this.Invoke("Execute", new object[] {
                        v_betreff});
            return ((string)(results[0]));
        }

		[LogTraceExtension()]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("www.altiris.com/ExecuteAndReturnPID", RequestNamespace="www.altiris.com", ResponseNamespace="www.altiris.com", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public TrackingIDAndProcessID ExecuteAndReturnPID(string v_betreff) {
            object[] results = this.Invoke("ExecuteAndReturnPID", new object[] {
                        v_betreff});
            return ((TrackingIDAndProcessID)(results[0]));
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("www.altiris.com/CheckTimeoutsAndEscalations", RequestNamespace="www.altiris.com", ResponseNamespace="www.altiris.com", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [LogTraceExtension()]
        public bool CheckTimeoutsAndEscalations() {
            object[] results = this.Invoke("CheckTimeoutsAndEscalations", new object[0]);
            return ((bool)(results[0]));
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("www.altiris.com/TrackStatus", RequestNamespace="www.altiris.com", ResponseNamespace="www.altiris.com", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [LogTraceExtension()]
        public WorkStatus TrackStatus(string workflowTrackingId) {
            object[] results = this.Invoke("TrackStatus", new object[] {
                        workflowTrackingId});
            return ((WorkStatus)(results[0]));
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("www.altiris.com/GetCurrentWorkflowTasks", RequestNamespace="www.altiris.com", ResponseNamespace="www.altiris.com", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [LogTraceExtension()]
        public WorkflowTaskResult[] GetCurrentWorkflowTasks(string workflowTrackingId) {
            object[] results = this.Invoke("GetCurrentWorkflowTasks", new object[] {
                        workflowTrackingId});
            return ((WorkflowTaskResult[])(results[0]));
        }

		[LogTraceExtension()]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("www.altiris.com/GetCurrentWorkflowTaskIDs", RequestNamespace="www.altiris.com", ResponseNamespace="www.altiris.com", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] GetCurrentWorkflowTaskIDs(string workflowTrackingId) {
            object[] results = this.Invoke("GetCurrentWorkflowTaskIDs", new object[] {
                        workflowTrackingId});
            return ((string[])(results[0]));
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("www.altiris.com/CheckAutoStart", RequestNamespace="www.altiris.com", ResponseNamespace="www.altiris.com", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [LogTraceExtension()]
        public bool CheckAutoStart() {
            object[] results = this.Invoke("CheckAutoStart", new object[0]);
            return ((bool)(results[0]));
        }
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="www.altiris.com")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("LogicBase.Tool.Generator", "7.1.0.0")]
	[CustomToString(), CustomEquals()]
    [Serializable]
    public class TrackingIDAndProcessID {
		
		#region Constructors

        public TrackingIDAndProcessID() {
        }

        #endregion

		#region Methods

		
		public override string ToString() {
			Type myType = this.GetType();
			if (myType.GetCustomAttributes(typeof(CustomToStringAttribute), true).Length > 0) {
				string text = "Type: " + myType.Name;
				foreach (PropertyInfo pi in myType.GetProperties()) {
					if (pi.GetCustomAttributes(typeof(IncludeInToStringAttribute), true).Length > 0)
						text += System.Environment.NewLine + pi.Name + ": " +  pi.GetValue(this, null);
				}
				return text;
			} else 
				return base.ToString();
		}
		
		#endregion
		
		#region Members

		private string _workflowTrackingID;
        private string _processID;

		[IncludeInEquals(), IncludeInToString()]
        public string WorkflowTrackingID {
            get {
                return this._workflowTrackingID;
            }
            set {
                this._workflowTrackingID = value;
            }
        }
        
		[IncludeInToString(), IncludeInEquals()]
        public string ProcessID {
            get {
                return this._processID;
            }
            set {
                this._processID = value;
            }
        }
		
		#endregion
    }
	
	public class TrackingIDAndProcessIDDataHandler : LogicBase.Core.Data.AbstractDataHandler, LogicBase.Core.Data.IMultipleValueDataHandler {

		/// <summary>
		/// Gets the handled data type.
		/// </summary>
		/// <value>A <c>Type</c> indicating the class handled.</value>
		public override System.Type DataType {
			get {
				return typeof(TrackingIDAndProcessID);
			}
		}

		/// <summary>
		/// Constructs a new instance of the handled data type.
		/// </summary>
		/// <param name="array">If <c>true</c>, returns a zero length array.</param>
		public override object CreateNew(bool array) {
			if (array) {
				return Array.CreateInstance(DataType, 0);
			} else {
				return Activator.CreateInstance(DataType);
			}
		}
		
		
		/// <summary>
		/// Determines conversion compatibility.
		/// </summary>
		/// <param name="t">Datatype to test for compatibility.</param>
		/// <returns><c>true</c> if datatype is compatible, <c>false</c> otherwise.</returns>
		protected override bool CanConvertFrom(Type t) {
			return false;
		}
	}

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="www.altiris.com")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("LogicBase.Tool.Generator", "7.1.0.0")]
	[CustomToString(), CustomEquals()]
    [Serializable]
    public class WorkStatus {
		
		#region Constructors

        public WorkStatus() {
        }
        #endregion

		#region Methods

		
		public override string ToString() {
			Type myType = this.GetType();
			if (myType.GetCustomAttributes(typeof(CustomToStringAttribute), true).Length > 0) {
				string text = "Type: " + myType.Name;
				foreach (PropertyInfo pi in myType.GetProperties()) {
					if (pi.GetCustomAttributes(typeof(IncludeInToStringAttribute), true).Length > 0)
						text += System.Environment.NewLine + pi.Name + ": " +  pi.GetValue(this, null);
				}
				return text;
			} else 
				return base.ToString();
		}
		
		#endregion
		
		#region Members

		private string _workflowTrackingID;
		private WorkStatusItem[] _statusItems = new WorkStatusItem[0];

		[IncludeInToString(), IncludeInEquals()]
        public string WorkflowTrackingID {
            get {
                return this._workflowTrackingID;
            }
            set {
                this._workflowTrackingID = value;
            }
        }
        
		[IncludeInToString(), IncludeInEquals()]
        public WorkStatusItem[] StatusItems {
            get {
                return this._statusItems;
            }
            set {
                this._statusItems = value;
            }
        }
		
		#endregion
    }
	
	public class WorkStatusDataHandler : LogicBase.Core.Data.AbstractDataHandler, LogicBase.Core.Data.IMultipleValueDataHandler {

		/// <summary>
		/// Gets the handled data type.
		/// </summary>
		/// <value>A <c>Type</c> indicating the class handled.</value>
		public override System.Type DataType {
			get {
				return typeof(WorkStatus);
			}
		}

		/// <summary>
		/// Constructs a new instance of the handled data type.
		/// </summary>
		/// <param name="array">If <c>true</c>, returns a zero length array.</param>
		public override object CreateNew(bool array) {
			if (array) {
				return Array.CreateInstance(DataType, 0);
			} else {
				return Activator.CreateInstance(DataType);
			}
		}
		
		
		/// <summary>
		/// Determines conversion compatibility.
		/// </summary>
		/// <param name="t">Datatype to test for compatibility.</param>
		/// <returns><c>true</c> if datatype is compatible, <c>false</c> otherwise.</returns>
		protected override bool CanConvertFrom(Type t) {
			return false;
		}
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="www.altiris.com")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
	[CustomToString(), CustomEquals()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("LogicBase.Tool.Generator", "7.1.0.0")]
    [Serializable]
	public class WorkStatusItem {
		
		#region Constructors

        public WorkStatusItem() {
        }
		#endregion

		#region Methods

		
		public override string ToString() {
			Type myType = this.GetType();
			if (myType.GetCustomAttributes(typeof(CustomToStringAttribute), true).Length > 0) {
				string text = "Type: " + myType.Name;
				foreach (PropertyInfo pi in myType.GetProperties()) {
					if (pi.GetCustomAttributes(typeof(IncludeInToStringAttribute), true).Length > 0)
						text += System.Environment.NewLine + pi.Name + ": " +  pi.GetValue(this, null);
				}
				return text;
			} else 
				return base.ToString();
		}
		
		#endregion
		
		#region Members

		private string _workflowTaskID;
		private string _componentName;
		private string _componentDescription;
		private string _componentID;
		private string _eventType;
		private string _description;
		private int _escalationSequenceNumber;
		private string _finishPath;
		private System.DateTime _when;

		[IncludeInToString(), IncludeInEquals()]
		public string WorkflowTaskID {
		  get {
		      return this._workflowTaskID;
		  }
		  set {
		      this._workflowTaskID = value;
		  }
		}
        
		[IncludeInEquals(), IncludeInToString()]
		public string ComponentName {
		  get {
		      return this._componentName;
		  }
		  set {
		      this._componentName = value;
		  }
		}
        
		[IncludeInEquals(), IncludeInToString()]
        public string ComponentDescription {
            get {
                return this._componentDescription;
            }
            set {
                this._componentDescription = value;
            }
        }
        
		[IncludeInEquals(), IncludeInToString()]
        public string ComponentID {
            get {
                return this._componentID;
            }
            set {
                this._componentID = value;
            }
        }
        
		[IncludeInEquals(), IncludeInToString()]
		public string EventType {
		  get {
		      return this._eventType;
		  }
		  set {
		      this._eventType = value;
		  }
		}
        
		[IncludeInEquals(), IncludeInToString()]
		public string Description {
		  get {
		      return this._description;
		  }
		  set {
		      this._description = value;
		  }
		}
        
		[IncludeInEquals(), IncludeInToString()]
        public int EscalationSequenceNumber {
            get {
                return this._escalationSequenceNumber;
            }
            set {
                this._escalationSequenceNumber = value;
            }
        }
        
		[IncludeInEquals(), IncludeInToString()]
        public string FinishPath {
            get {
                return this._finishPath;
            }
            set {
                this._finishPath = value;
            }
        }
        
		[IncludeInEquals(), IncludeInToString()]
		public System.DateTime When {
		  get {
		      return this._when;
		  }
		  set {
		      this._when = value;
		  }
		}
		#endregion
    }
	
	public class WorkStatusItemDataHandler : LogicBase.Core.Data.AbstractDataHandler, LogicBase.Core.Data.IMultipleValueDataHandler {

		/// <summary>
		/// Gets the handled data type.
		/// </summary>
		/// <value>A <c>Type</c> indicating the class handled.</value>
		public override System.Type DataType {
			get {
				return typeof(WorkStatusItem);
			}
		}

		/// <summary>
		/// Constructs a new instance of the handled data type.
		/// </summary>
		/// <param name="array">If <c>true</c>, returns a zero length array.</param>
		public override object CreateNew(bool array) {
			if (array) {
				return Array.CreateInstance(DataType, 0);
			} else {
				return Activator.CreateInstance(DataType);
			}
		}
		
		
		/// <summary>
		/// Determines conversion compatibility.
		/// </summary>
		/// <param name="t">Datatype to test for compatibility.</param>
		/// <returns><c>true</c> if datatype is compatible, <c>false</c> otherwise.</returns>
		protected override bool CanConvertFrom(Type t) {
			return false;
		}
	}
    
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="www.altiris.com")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("LogicBase.Tool.Generator", "7.1.0.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
	[CustomToString(), CustomEquals()]
    [Serializable]
	public class WorkflowTaskResult {
		
		#region Constructors
        public WorkflowTaskResult() {
        }

		#endregion
		#region Methods

		
		public override string ToString() {
			Type myType = this.GetType();
			if (myType.GetCustomAttributes(typeof(CustomToStringAttribute), true).Length > 0) {
				string text = "Type: " + myType.Name;
				foreach (PropertyInfo pi in myType.GetProperties()) {
					if (pi.GetCustomAttributes(typeof(IncludeInToStringAttribute), true).Length > 0)
						text += System.Environment.NewLine + pi.Name + ": " +  pi.GetValue(this, null);
				}
				return text;
			} else 
				return base.ToString();
		}
		
		#endregion
		
		#region Members

		private string _workflowTaskID;
		private string _webServiceName;
		private string _componentClassName;
		private string _componentName;

		[IncludeInEquals(), IncludeInToString()]
		public string WorkflowTaskID {
		  get {
		      return this._workflowTaskID;
		  }
		  set {
		      this._workflowTaskID = value;
		  }
		}
        
		[IncludeInEquals(), IncludeInToString()]
        public string WebServiceName {
            get {
                return this._webServiceName;
            }
            set {
                this._webServiceName = value;
            }
        }
        
		[IncludeInEquals(), IncludeInToString()]
        public string ComponentClassName {
            get {
                return this._componentClassName;
            }
            set {
                this._componentClassName = value;
            }
        }
        
		[IncludeInEquals(), IncludeInToString()]
		public string ComponentName {
		  get {
		      return this._componentName;
		  }
		  set {
		      this._componentName = value;
		  }
		}
		
		#endregion
    }
	
	public class WorkflowTaskResultDataHandler : LogicBase.Core.Data.AbstractDataHandler, LogicBase.Core.Data.IMultipleValueDataHandler {

		/// <summary>
		/// Gets the handled data type.
		/// </summary>
		/// <value>A <c>Type</c> indicating the class handled.</value>
		public override System.Type DataType {
			get {
				return typeof(WorkflowTaskResult);
			}
		}

		/// <summary>
		/// Constructs a new instance of the handled data type.
		/// </summary>
		/// <param name="array">If <c>true</c>, returns a zero length array.</param>
		public override object CreateNew(bool array) {
			if (array) {
				return Array.CreateInstance(DataType, 0);
			} else {
				return Activator.CreateInstance(DataType);
			}
		}
		
		
		/// <summary>
		/// Determines conversion compatibility.
		/// </summary>
		/// <param name="t">Datatype to test for compatibility.</param>
		/// <returns><c>true</c> if datatype is compatible, <c>false</c> otherwise.</returns>
		protected override bool CanConvertFrom(Type t) {
			return false;
		}
    }
}
