/*
 * Keeps a local table of VSParameterEnum values and exchanges them with a bridge controller on the
 * network client. Outgoing changes go through SetOnServer and EmitEventToServer, which turn the
 * value into text and write it to fixed bridge parameters. Register sets which parameters the
 * bridge should watch. Incoming callbacks update Status or store values through the string
 * indexer, and each store raises ParameterChanged. StatusChanged fires only when the status
 * actually changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VsComLibPort;

namespace ObbeNor {
class VSParameterManager
{
	#region Events

	public event Action<object, VSConnectionStatus> StatusChanged;

	public event Action<object, VSParameterEnum, object> ParameterChanged;

	#endregion

    #region Fields
	VSConnectionStatus status;

	VsComLibPort.NetworkClient vsClient;

	VsComLibPort.ParameterControllerList parameterControllerList;

	Dictionary<VSParameterEnum, object> parameters;

	#endregion

	#region Properties

	public VSConnectionStatus Status
	{
		get { return status; }
		set
		{
		    // Returns early on an unchanged value, so StatusChanged fires once per real
		    // transition, such as Connected to Disconnected.
		    if (status == value) { return; }
		    status = value;
		    if (StatusChanged != null)
			{
		        StatusChanged(this, status);
		    }
		}
	}

	#endregion

	#region Constructor

	public VSParameterManager(VsComLibPort.NetworkClient vsClient, VsComLibPort.ParameterControllerList parameterController)
	{
		this.vsClient = vsClient;
		this.parameterControllerList  = parameterController;

		parameters = new Dictionary<VSParameterEnum, object>();
		foreach (VSParameterEnum parEnum in Enum.GetValues(typeof(VSParameterEnum)))
		{
			parameters.Add(parEnum, null);	// Add all parameters, to make sure the contain method always returns true.
		}
	}
	#endregion

	#region Methods

	public bool Contains(VSParameterEnum param)
	{
	    return parameters.ContainsKey(param);
	}

	public void Remove(VSParameterEnum param)
	{
		parameters.Remove(param);
	}
	#endregion

	#region Set/Emit

	public void SetOnServer(VSParameterEnum parEnum, string val)
	{
		// To avoid that the password is shown in the log
		if(VSParameterEnum.BUConnectToPassword != parEnum)
			Log.Info("SetOnServer: {0} {1}", parEnum.ToString(), val);
		// The password is left out of the log only in this overload, but it is still sent to the
		// server like any other value.
		SendBridgeVS2Parameter(parEnum.ToString(), val);
	}

	public void SetOnServer(VSParameterEnum parEnum, bool val)
	{
		Log.Info("SetOnServer: {0} {1}", parEnum.ToString(), val);
		SendBridgeVS2Parameter(parEnum.ToString(), val ? "True" : "False");
	}

    public void SetOnServer(VSParameterEnum parEnum, int val)
    {
	    Log.Info("SetOnServer: {0} {1}", parEnum.ToString(), val);
	    SendBridgeVS2Parameter(parEnum.ToString(), val.ToString());
    }

	public void EmitEventToServer(VSParameterEnum parEnum)
	{
        Log.Info("EmitEventToServer: {0}", parEnum.ToString());
        EmitBridgeVS2Event(parEnum.ToString());
    }


    private void SendBridgeVS2Parameter(string name, string value)
	{
		// Each send clears the composite values, sets exactly one name and value pair, then
		// commits. A call therefore carries one parameter and no leftovers from an earlier one.
		var p = parameterControllerList.getBridgeController(vsClient).getParameterReference("BridgeVS2ParameterToManikin");
        p.clearCompositeValues();
        p.setCompositeValue(name, value);
        p.commitCompositeValues();
	}

	private void EmitBridgeVS2Event(string name)
	{
        var p = parameterControllerList.getBridgeController(vsClient).getParameterReference("BridgeVS2EventToManikin");
        p.setValue(name, true);
	}

    #endregion

    #region Get

    public object this[VSParameterEnum parEnum]
	{
		get
		{
			if (parameters.TryGetValue(parEnum, out var obj))
			{
			    return obj;
			}

		    return null;
		}
		set
		{
			// Stores even a key that was removed from the table, and raises ParameterChanged on
			// every set, also when the value has not changed.
			parameters[parEnum] = value;

			if (ParameterChanged != null)
			{
			    ParameterChanged(this, parEnum, value);
			}
		}
	}

	public object this[string parString]
	{
		get
		{
			// Enum.TryParse is case-sensitive here and also accepts numeric text, so "5" maps to
			// value 5. Any other unparsable name reads as null.
			if (Enum.TryParse(parString, out VSParameterEnum parEnum))
			{
			    return this[parEnum];
			}
			return null;
		}
		set
		{
			if (Enum.TryParse(parString, out VSParameterEnum parEnum))
			{
			    this[parEnum] = value;
			}
			else
			{
				// An unknown name is logged and dropped, so no ParameterChanged is raised for it.
				Log.Info(@"Unable to parse parameter '{0}'", parString);
			}
		}
	}

	#endregion

	#region VmSignals

	public void Register(params VSParameterEnum[] parameters)
	{
		string variableWatches = "";
		foreach(var parameter in parameters)
		{
			// Only members below __StartOfDependentParameters (1000) go into the watch list; for
			// example members 5 and 12 give "5's name,12's name" joined by a comma, while 1000 and
			// above are skipped.
			if(parameter < VSParameterEnum.__StartOfDependentParameters)
			{
				variableWatches += (variableWatches == "" ? "" : ",") + parameter.ToString();
			} 
		}
		SetupVariableWatch(variableWatches);	
	}

	private void SetupVariableWatch(string variableWatches)
	{
		var p = parameterControllerList.getBridgeController(vsClient).getParameterReference("BridgeVS2ParameterWatches");
        p.setValue("", false);
        p.setValue(variableWatches, false);
    }

	public void connectionEstablishedOut()
	{
	    Log.Info("connectionEstablishedOut");
	    Status = VSConnectionStatus.Connected;
	}

	public void disconnectedOut()
	{
	    Log.Info("disconnectedOut()");
		Status = VSConnectionStatus.Disconnected;
	}

	public void parameterChangedOutInt(string p_a_paramName, int p_a_newValue)
	{
	    Log.Info(@"parameterChangedOutInt() : {0} - {1}", p_a_paramName, p_a_newValue);
	    // Goes through the string indexer, so the name must parse to a VSParameterEnum value to be
	    // stored and announced.
	    this[p_a_paramName] = p_a_newValue;
	}

	public void parameterChangedOutStr(string p_a_paramName, string p_a_newValue)
	{
	    Log.Info(@"parameterChangedOutStr() : {0} - {1}", p_a_paramName, p_a_newValue);
	    this[p_a_paramName] = p_a_newValue;
	}

	#endregion
	public string ToText()
	{
		var sb = new System.Text.StringBuilder();

		foreach(var item in parameters)
		{
			// Writes one line per entry: the key padded to 36 characters, then the value in
			// quotes, which stays empty while the value is null.
			sb.Append(string.Format("{0,-36} '{1}'\n", item.Key, item.Value));
		}

		return sb.ToString();
	}

	public void DisconnectEvents()
	{
		// Drops every subscriber at once, so later status or parameter changes raise nothing until
		// handlers subscribe again.
		StatusChanged = null;
		ParameterChanged = null;
	}
	}
}
