/*
 * Calls the Execute method of a MyService web service proxy with one string parameter, v_betreff,
 * and stores the returned string in a flow variable whose name is configured in Result. Each
 * designer-facing property setter that can change validity calls IsValid(true), which re-runs
 * RunValidation. WriteToStream and ReadFromStream persist the same fields under matching keys.
 * GetAddedData declares the output variable to the flow. At run time, Run resolves the parameter,
 * URL, timeout and optional security token against the flow data, obtains the proxy from
 * ProxyFactory, optionally attaches a client certificate from a local X509 store, and then makes
 * the call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing.Design;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using LogicBase.Core;
using LogicBase.Framework;
using LogicBase.Core.Utilities;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Core.Security;
using LogicBase.Core.Utilities.DynamicType;
using LogicBase.Components.Default.Security;


namespace MyServiceDynamicService
{
    [PropertyPageJoin("Advanced", "Others")]
	[PropertyPageJoin("Configuration", "relative url", "headers", "inputs", "outputs")]
	[PropertyPageJoin("Directory Service", "Session")]
	[VirtuosoComponentDescription]
	[PropertyPageJoin("Params Usage", "input params", "output params")]
    [PropertyPageJoin("Security", "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security")]
    [PropertyPageOrder("Configuration", "Advanced", "Settings")]
	public class ExecuteComponent : AbstractSinglePathProcessComponent, IStorable, ISinglePathDataAdded
	{
		/// <summary>
		/// Only in design mode does the constructor give Url a default value, so a component
		/// created at run time keeps an empty Url until it is configured or read from a stream.
		/// </summary>
		public ExecuteComponent() :base()
		{
			if( DesignMode.IsInDesignMode)
			{
Url.DefaultValue = "http://webservice.example/email_modul_2/MyService.asmx";
			}
		}

        /// <summary>
        /// The default 30000 is read back as an int in Run and assigned unchanged to the proxy's
        /// Timeout, so a variable bound here must resolve to an int or the cast in Run throws.
        /// </summary>
        VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(int), 30000);
        [VariableOrValueNotEmptyRule()]
        [VariableType(typeof(int), false)]
		[System.ComponentModel.Category("Others")]
        public VariableOrValueDataType Timeout { 
            get{return _Timeout;}
            set
            {
                // Replacing the value triggers IsValid(true) so the designer re-checks the
                // not-empty rule straight away.
                _Timeout = value;
				this.IsValid(true); 
            }
        }

		/// <summary>
		/// The usage value drives three things: with Ignore, v_betreff is hidden in the designer,
		/// skipped by validation and replaced with null in Run. With MustBeFilledIn, an empty value
		/// is an error, and with Optional it is a warning.
		/// </summary>
		WebParamUsageType _usage_Input_v_betreff = WebParamUsageType.Optional;
		[PropertyEditor(typeof(RadioButtonGroup))]
		[System.ComponentModel.Category("input params")]
		[System.ComponentModel.DisplayName("v_betreff")]
		public WebParamUsageType Usage_Input_v_betreff
		{
			get{return this._usage_Input_v_betreff;}
			set{this._usage_Input_v_betreff = value;	this.IsValid(true);}
		}

		VariableOrValueDataType _v_betreff = new VariableOrValueDataType(typeof(string));
        [HideIfValueIs("Usage_Input_v_betreff", WebParamUsageType.Ignore)]
        [VariableType(typeof(string), false)]
		[System.ComponentModel.Category("inputs")]
        public VariableOrValueDataType v_betreff { 
            get{return _v_betreff;}
            set
            {
                _v_betreff = value;
				this.IsValid(true); 
            }
        }


        /// <summary>
        /// The value is resolved against the flow data at run time and assigned to the proxy's Url
        /// before the call, so it may come from a variable.
        /// </summary>
        VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(string));
        [VariableType(typeof(string), false)]//to give us hints in designer
        [VariableOrValueNotEmptyRule()]
		[System.ComponentModel.Category("relative url")]
        public VariableOrValueDataType Url
        {
            get { return _Url; }
            set
            {
                _Url = value;
                this.IsValid(true);
            }
        }
		/// <summary>
		/// The security token is optional. Run resolves it only when IsFilledIn is true and
		/// otherwise hands null to ProxyFactory.
		/// </summary>
		VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(ProxySecurityToken));

		
		[System.ComponentModel.Category("Security")]
		[VariableType(typeof(ProxySecurityToken))]
		public VariableOrValueDataType SecurityToken
		{
			get{return _securityToken;}
			set{_securityToken = value;this.IsValid(true);}
		}

		/// <summary>
		/// This switch shows or hides the four certificate properties below through HideIfValueIs.
		/// It also makes RunValidation require FindValue and makes Run open the certificate store.
		/// </summary>
		bool useClientCertificate = false;
		[System.ComponentModel.Category("Client Certificate")]
		[PropertyIndex(0)]
		public bool UseClientCertificate
		{
			get{return useClientCertificate;}
			set{useClientCertificate = value;this.IsValid(true);}
		}

		StoreName _StoreName = StoreName.My;
		[System.ComponentModel.Category("Client Certificate")]
		[PropertyIndex(1)]
		[HideIfValueIs("UseClientCertificate", false)]
		public StoreName StoreName
		{
			get{return this._StoreName;}
			// Unlike most setters here, this one does not call IsValid, because RunValidation
			// never reads StoreName. The same holds for StoreLocation and FindType.
			set{this._StoreName = value;}
		}

		StoreLocation _StoreLocation = StoreLocation.CurrentUser;
		[HideIfValueIs("UseClientCertificate", false)]
		[System.ComponentModel.Category("Client Certificate")]
		[PropertyIndex(2)]
		public StoreLocation StoreLocation
		{
			get{return this._StoreLocation;}
			set{this._StoreLocation = value;}
		}

		X509FindType _FindType = X509FindType.FindBySubjectName;
		[PropertyIndex(3)]
		[HideIfValueIs("UseClientCertificate", false)]
		[System.ComponentModel.Category("Client Certificate")]
		public X509FindType FindType
		{
			get{return this._FindType;}
			set{this._FindType = value;}
		}

		/// <summary>
		/// At run time this is resolved and passed as the search value for FindType. For example,
		/// with FindBySubjectName, a value that matches part of a certificate's subject name
		/// selects it.
		/// </summary>
		VariableOrValueDataType _FindValue= new VariableOrValueDataType(typeof(string));
		
		[VariableType(typeof(string))]
		[System.ComponentModel.Category("Client Certificate")]
		[PropertyIndex(4)]
		[HideIfValueIs("UseClientCertificate", false)]
		public VariableOrValueDataType FindValue
		{
			get{return this._FindValue;}
			set{this._FindValue = value;this.IsValid(true);}
		}
		/// <summary>
		/// The flag feeds both the nullable argument of the DataDefinition in GetAddedData and the
		/// null check after the call in Run.
		/// </summary>
		bool _canReturnNull = false;
		[System.ComponentModel.Category("outputs")]
		[PropertyIndex(0)]
		public bool CanReturnNull
		{
			get{return _canReturnNull;}
			set{_canReturnNull = value;this.IsValid(true);}
		}
		
		/// <summary>
		/// The name of the output variable the result is written under, not the result itself. The
		/// StringNotEmptyRule flags an empty name.
		/// </summary>
		string _Result = "ExecuteComponentResult";
		[System.ComponentModel.Category("outputs")]
		[StringNotEmptyRule()]
        [VariableType(typeof(string), false, true)]
		[System.ComponentModel.Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(UITypeEditor))]
		public string Result
		{
			get{return _Result;}
			set{_Result = value;this.IsValid(true);}
		}

		

		protected override InvalidReason[] RunValidation()
		{
			InvalidReasonsList invalidReasons = new InvalidReasonsList();
			
			// Example: with UseClientCertificate true and FindValue left empty, this adds an Error
			// on FindValue. With UseClientCertificate false, FindValue is never checked.
			if(useClientCertificate &&(_FindValue==null || !_FindValue.IsFilledIn()))
			{
				invalidReasons.Add(new InvalidReason(this,"Client Certificate not set", BreakLevel.Error, "FindValue"));
			}
			
			// An empty subject is an error only for MustBeFilledIn usage; for Optional it is reported at
			// BreakLevel.Warning, and for Ignore it is not reported at all because the value is
			// never sent.
			bool ok = this._v_betreff.IsFilledIn();
			if(!ok)
			{
				if (this._usage_Input_v_betreff == WebParamUsageType.MustBeFilledIn)
				{ 
					invalidReasons.Add(new InvalidReason(this, "'v_betreff' must be filled in", "v_betreff")); 
				}			 
				else if (this._usage_Input_v_betreff == WebParamUsageType.Optional)
				{ 
					invalidReasons.Add(new InvalidReason(this,"'v_betreff' is empty", BreakLevel.Warning, "v_betreff"));
				}
			}
				
				

			return invalidReasons.GetInvalidReasons();
		}
		public override void WriteToStream(ObjectWriteStream stream)
		{
			// Base state is written first, and ReadFromStream reads it first as well. Each key
			// here must match the key read back there, or that field falls back to its default.
			base.WriteToStream(stream);
			stream.AddValue("_Url", _Url);
            stream.AddValue("_Timeout", _Timeout);
            stream.AddValue("_canReturnNull", _canReturnNull);
            stream.AddValue("_Result", _Result);
			stream.AddValue("_usage_Input_v_betreff", _usage_Input_v_betreff);
			stream.AddValue("_v_betreff", _v_betreff);
			stream.AddValue("StoreName", _StoreName);
			stream.AddValue("StoreLocation", _StoreLocation);
			stream.AddValue("FindType", _FindType);
			stream.AddValue("FindValue", _FindValue);
			stream.AddValue("useClientCertificate",useClientCertificate);
			stream.AddValue("_securityToken",_securityToken);
		}
		
		public override void ReadFromStream(ObjectReadStream stream)
		{
			base.ReadFromStream(stream);
			// _Url, _Timeout and _Result are read without a ContainsValue check. The remaining
			// keys are guarded, so streams written without them keep the field initializer
			// defaults, such as StoreName.My and CurrentUser.
			_Url = (VariableOrValueDataType)stream.GetValue("_Url",typeof(VariableOrValueDataType));
            _Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
            if (stream.ContainsValue("_canReturnNull"))
                _canReturnNull = stream.GetBoolean("_canReturnNull");
            _Result = (string)stream.GetValue("_Result", typeof(string));
            // Without this check, a flow saved before the usage setting existed keeps the Optional
            // default set in the field initializer.
            if (stream.ContainsValue("_usage_Input_v_betreff"))
            
			_usage_Input_v_betreff = (WebParamUsageType)stream.GetValue("_usage_Input_v_betreff", typeof(WebParamUsageType));
            
         	if (stream.ContainsValue("_v_betreff"))
            	_v_betreff = (VariableOrValueDataType)stream.GetValue("_v_betreff", typeof(VariableOrValueDataType));
            	
			if (stream.ContainsValue("StoreName"))
				_StoreName = stream.GetValue<StoreName>("StoreName");
			if (stream.ContainsValue("StoreLocation"))
				_StoreLocation = stream.GetValue<StoreLocation>("StoreLocation");
			if (stream.ContainsValue("FindType"))
				_FindType = stream.GetValue<X509FindType>("FindType");
			if (stream.ContainsValue("FindValue"))
				_FindValue = stream.GetValue<VariableOrValueDataType>("FindValue");
			if (stream.ContainsValue("useClientCertificate"))
				useClientCertificate = stream.GetBoolean("useClientCertificate");
			if (stream.ContainsValue("_securityToken"))
				_securityToken = (VariableOrValueDataType)stream.GetValue("_securityToken",typeof(VariableOrValueDataType));
		}

	    public DataDefinition[] GetAddedData()
        {
            List<DataDefinition> defs = new List<DataDefinition>();

            // With an empty Result name, no variable is declared to the flow, and Run would then
            // write under an empty key.
            if (Result != null && Result != "")
            {
                defs.Add(new DataDefinition(Result, typeof(string), false, CanReturnNull));
            }
            return defs.ToArray();
        }

		public override void Run(IData data)
		{
			try
			{
				// Extract values
                string v_betreff = (string)this.v_betreff.GetValue(data);
                // For Ignore usage the configured value is replaced with null before the call. A
                // value-type parameter could not hold null, which is why that case throws.
                if (_usage_Input_v_betreff != WebParamUsageType.Ignore)
                {
                    if (IsDebugEnabled)
                    {
                        if (v_betreff != null)
                        {
                            LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "v_betreff", typeof(string), v_betreff));
                        }
                        else
                        {
                            LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "v_betreff", typeof(string))); 
                        }
                    }
                }
                else
                {
                    //WebParamUsageType.Ignore
                    if (typeof(string).IsValueType) throw new Exception("ValueType webparam cannot be ignored");
                    v_betreff = null;
                }
                string url = (string)Url.GetValue(data);
                if (IsDebugEnabled)
                {
                    LogDebug(data, "Url = " + url);
                }
                // A resolved value that is not a boxed int makes this cast throw, which the catch
                // block below logs and rethrows.
                int timeout = (int)Timeout.GetValue(data);
                if (IsDebugEnabled)
                {
                    LogDebug(data, "Timeout = " + timeout.ToString());
                }

				//setup proxy object and send request
				ProxySecurityToken securityToken= null;
				// With no token configured, null is passed to the proxy factory.
				if(this._securityToken.IsFilledIn())
				{
					securityToken = (ProxySecurityToken)this._securityToken.GetValue(data);
				}
				// The proxy is created per Run call, so Url, Timeout and any client certificate
				// apply only to this invocation.
				MyService service =(MyService)ProxyFactory.GetProxy(typeof(MyService), securityToken);
				service.Url = url;
				service.Timeout =timeout;
                if (useClientCertificate)
				{
					// The store is opened read-only and closed again when the block is left.
					using (X509Store store = new X509Store(StoreName, StoreLocation))
					{
						store.Open(OpenFlags.ReadOnly);
						// Passing true as validOnly makes Find return only certificates that pass
						// validation. When several match, the first in the returned collection is
						// used.
						X509Certificate2Collection certs = store.Certificates.Find(FindType,FindValue.GetValue(data),true);
						if(certs.Count<1) throw new Exception("Client Certificate is not found!");
						service.ClientCertificates.Add(certs[0]);
					}
				}

				// The call is made only after all configuration has been applied to the proxy. Any
				// exception from it goes to the catch block below.
				String trackingId = service.Execute(v_betreff);

				// Send result(s) to outputs
                if (trackingId != null)
                {
                    // A non-null result overwrites the variable named by Result. When the result
                    // is null and CanReturnNull is true, the variable is left untouched rather
                    // than set to null.
                    data[Result] = trackingId;
                }
                else
                {
                    if (!CanReturnNull)
                    {
                        // With error logging enabled, this exception is logged here and again in
                        // the catch block, since it is thrown inside the same try.
                        Exception excep = new Exception("Null return is not allowed");
                        if (IsErrorEnabled) LogError(data, excep);
                        throw excep;
                    }
                } 
                if (IsDebugEnabled)
                {
                    LogDebug(data, "done!");
                }

			}
			catch (Exception e)
			{
                if (IsErrorEnabled)
                {
                    LogError(data, "Exception at Run method with message :" + e.Message);
                }
				
				// A bare throw rethrows the original exception with its stack trace, so callers
				// see the failure itself rather than a wrapper.
				throw;
			}
			
		}
	}
}
