// Replacement for the control unit's parameter-link library (VsComLibPort): the parameter references
// through which values, events and the watch list go to the unit (see NetworkClient.cs for the protocol).
using System.Collections.Generic;

namespace VsComLibPort
{
	public class ParameterControllerList
	{
		public BridgeController getBridgeController(NetworkClient client)
		{
			return new BridgeController(client);
		}
	}

	public class BridgeController
	{
		private readonly NetworkClient client;

		internal BridgeController(NetworkClient client)
		{
			this.client = client;
		}

		public ParameterReference getParameterReference(string name)
		{
			return new ParameterReference(client, name);
		}
	}

	/// <summary>
	/// One parameter of the unit's bridge, such as BridgeVS2ParameterToManikin. Every write goes out.
	/// </summary>
	public class ParameterReference
	{
		private readonly NetworkClient client;
		private readonly string name;
		private readonly List<KeyValuePair<string, string>> compositeValues = new List<KeyValuePair<string, string>>();

		internal ParameterReference(NetworkClient client, string name)
		{
			this.client = client;
			this.name = name;
		}

		public void setValue(string value, bool always)
		{
			client.Send(name, value);
		}

		public void clearCompositeValues()
		{
			compositeValues.Clear();
		}

		public void setCompositeValue(string key, string value)
		{
			compositeValues.Add(new KeyValuePair<string, string>(key, value));
		}

		public void commitCompositeValues()
		{
			foreach (var pair in compositeValues)
			{
				client.Send(name, pair.Key, pair.Value);
			}
		}
	}
}
