// Stand-in for the Flash.External library, which no registry serves: it turns the movie's XML requests
// into ExternalInterfaceCall events and the host's calls into XML requests for the movie.
using System;
using System.Security;
using System.Xml.Linq;
using AxShockwaveFlashObjects;

namespace Flash.External
{
	public class FunctionCall
	{
		public string FunctionName { get; set; }
	}

	public class ExternalInterfaceCallEventArgs : EventArgs
	{
		public FunctionCall FunctionCall { get; set; }
	}

	public delegate object ExternalInterfaceCallEventHandler(object sender, ExternalInterfaceCallEventArgs e);

	public class ExternalInterfaceProxy
	{
		private readonly AxShockwaveFlash flash;

		public event ExternalInterfaceCallEventHandler ExternalInterfaceCall;

		public ExternalInterfaceProxy(AxShockwaveFlash flash)
		{
			this.flash = flash;
			flash.FlashCall += Flash_FlashCall;
		}

		private void Flash_FlashCall(object sender, string request)
		{
			ExternalInterfaceCallEventArgs e = new ExternalInterfaceCallEventArgs();
			e.FunctionCall = new FunctionCall { FunctionName = (string)XElement.Parse(request).Attribute("name") };
			object returnValue = ExternalInterfaceCall == null ? null : ExternalInterfaceCall(this, e);
			flash.SetReturnValue(ToXml(returnValue));
		}

		public void Call(string functionName, object[] arguments)
		{
			string xml = "";
			foreach (object argument in arguments)
				xml += ToXml(argument);
			flash.CallFunction("<invoke name=\"" + SecurityElement.Escape(functionName) + "\" returntype=\"xml\"><arguments>" + xml + "</arguments></invoke>");
		}

		private static string ToXml(object value)
		{
			if (value == null)
				return "<null/>";
			if (value is bool)
				return (bool)value ? "<true/>" : "<false/>";
			return "<string>" + SecurityElement.Escape(value.ToString()) + "</string>";
		}
	}
}
