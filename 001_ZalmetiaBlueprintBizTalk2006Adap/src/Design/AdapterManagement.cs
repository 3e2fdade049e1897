namespace Zalmetia.Blueprint.BizTalk2006.Adapters.SqlXml.Design
{
	using System;
	using System.IO;
	using System.Windows.Forms;
	using System.Xml;

	using Microsoft.BizTalk.Adapter.Framework;
	using Microsoft.BizTalk.Component.Interop;

	using Microsoft.Samples.BizTalk.Adapter.Common;
	using System.Reflection;
	
    /// <summary>
    /// Design-time side of the adapter: supplies the localized configuration schema for each config
    /// type, checks required location settings and rebuilds the uri element from them.
    /// </summary>
    [CLSCompliant(false)]
	public class AdapterManagement : AdapterManagementBase, IStaticAdapterConfig, IAdapterConfig, IAdapterConfigValidation
	{
		/// <summary>
		/// Base name must match the embedded resource name exactly. LocalizeSchema uses this
		/// manager to replace localizable text in the schemas.
		/// </summary>
		private static System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager("Zalmetia.Blueprint.BizTalk2006.Adapters.SqlXml.Design.SqlXmlAdapterResource", System.Reflection.Assembly.GetExecutingAssembly());

		/// <summary>
		///  Method to retrieve the static configuration schemas.
		/// </summary>
		/// <param name="type">Type of the configuration schema: Send/Solicit-Response/Receive</param>
		/// <returns>Configuration schema</returns>
		public string GetConfigSchema(ConfigType type)
		{
			// Each config type maps to an embedded XSD whose manifest name must match the string
			// here. Any other type returns null.
			switch (type)
			{
				case ConfigType.ReceiveHandler:
					return LocalizeSchema(GetResource("Zalmetia.Blueprint.BizTalk2006.Adapters.SqlXml.Design.ReceiveHandler.xsd"), resourceManager);

				case ConfigType.ReceiveLocation:
					return LocalizeSchema(GetResource("Zalmetia.Blueprint.BizTalk2006.Adapters.SqlXml.Design.ReceiveLocation.xsd"), resourceManager);

				case ConfigType.TransmitHandler:
					return LocalizeSchema(GetResource("Zalmetia.Blueprint.BizTalk2006.Adapters.SqlXml.Design.TransmitHandler.xsd"), resourceManager);

				case ConfigType.TransmitLocation:
					return LocalizeSchema(GetResource("Zalmetia.Blueprint.BizTalk2006.Adapters.SqlXml.Design.TransmitLocation.xsd"), resourceManager);

				default:
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Gets the service description.
		/// </summary>
		/// <param name="wsdls">Requested service descriptions</param>
		/// <returns>The content of the service description file chosen by the user</returns>
		public string[] GetServiceDescription(string[] wsdls)
		{
			// Starts as one empty string, so a cancelled dialog still returns a one-element array.
			// The requested wsdls are not read.
			string[] retVal = {""};
			System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog();
			fileDialog.Filter = "Service description files (*.wsdl)|*.wsdl|All files (*.*)|*.*";
			// Opens a modal dialog on the calling thread. Only the chosen file's text is returned.
			if(fileDialog.ShowDialog() == DialogResult.OK)
			{
				using(System.IO.TextReader xr = new System.IO.StreamReader(fileDialog.FileName))
				{
					retVal[0] = xr.ReadToEnd();
					xr.Close();
				}
			}
			return retVal;
		}

		/// <summary>
		/// Gets the service organization.
		/// </summary>
		/// <param name="endPointConfiguration">Endpoint configuration</param>
		/// <param name="NodeIdentifier">Node identifier</param>
		/// <returns>The content of the file chosen by the user</returns>
		public string GetServiceOrganization(IPropertyBag endPointConfiguration, string NodeIdentifier)
		{
			// Stays empty when the user cancels the dialog.
			string retVal = "";
			System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog();
			fileDialog.Filter = "Service description files (*.xml)|*.xml|All files (*.*)|*.*";
			if(fileDialog.ShowDialog() == DialogResult.OK)
			{
				using(System.IO.TextReader xr = new System.IO.StreamReader(fileDialog.FileName))
				{
					retVal = xr.ReadToEnd();
					xr.Close();
				}
			}
			return retVal;
		}

		/// <summary>
		/// Method to retrieve the schema specified by the xsd location.
		/// </summary>
        public Result GetSchema(string xsdLocation, string xsdNamespace, out string xsdSchema)
        {
            // Always reports success with no schema, whatever location or namespace is asked for.
            xsdSchema = null;
            return Result.Success;
        }

		/// <summary>
		/// Method to validate the configuration.
		/// </summary>
		/// <param name="configType">Type of the configuration</param>
		/// <param name="xmlInstance">Configuration instance</param>
		/// <returns>Validated configuration instance</returns>
		public string ValidateConfiguration(ConfigType configType, string xmlInstance)
		{
			// Handler configs pass through unchanged. Location configs are checked and get a
			// rebuilt uri. Any other type returns an empty string.
			string validatedInstance = string.Empty;

			switch (configType)
			{
				case ConfigType.ReceiveHandler:
					validatedInstance = xmlInstance;
					break;

				case ConfigType.ReceiveLocation:
		            validatedInstance = ValidateReceiveLocation(xmlInstance);
					break;

				case ConfigType.TransmitHandler:
					validatedInstance = xmlInstance;
					break;

				case ConfigType.TransmitLocation:
                  validatedInstance = ValidateTransmitLocation(xmlInstance);
					break;
			}

			return validatedInstance;
		}
       
        /// <summary>
        /// Method to retrieve the specified assembly resource.
        /// </summary>
        /// <param name="resource">Resource name</param>
        /// <returns>Content of the specified resource</returns>
        private string GetResource(string resource)
        {
            string content = null;

            // GetManifestResourceStream returns null for an unknown name, and the StreamReader
            // constructor then throws instead of returning null.
            if (resource != null)
            {
                Assembly assembly = this.GetType().Assembly;

                using (StreamReader sr = new StreamReader(assembly.GetManifestResourceStream(resource)))
                {
                    content = sr.ReadToEnd();
                }
            }

            return content;
        }

        /// <summary>
        /// Validates Receive Location properties.
        /// </summary>
        /// <param name="xmlInstance">Properties instance</param>
        /// <returns>Validated properties instance</returns>
        private string ValidateReceiveLocation(string xmlInstance)
        {
            XmlDocument document = new XmlDocument();
            // No resolver, so loading the instance never fetches external DTDs or entities.
            document.XmlResolver = null;
            document.LoadXml(xmlInstance);
            // ValidateField throws on the first missing or empty element, so every field listed
            // here is required. Only rootTag, commandType and xpath feed the uri.
            ValidateField(document, "databaseConnectionString");
            string rootTag = ValidateField(document, "rootTag");
            string commandType = ValidateField(document, "commandType");
            ValidateField(document, "mappingSchemaPath");
            ValidateField(document, "pollingInterval");
            ValidateField(document, "namespaces");
            string xpath = ValidateField(document, "xpath");

            XmlNode uriNode = document.SelectSingleNode("Config/uri");
            if (uriNode == null)
            {
                uriNode = document.CreateElement("uri");
                document.DocumentElement.AppendChild(uriNode);
            }

            // uri should be of the Format SQLXML://<rootTag>/<command Type>/<xpath>
            uriNode.InnerText = "SQLXML://" + rootTag + '/' + commandType + '/' + xpath;

            return document.OuterXml;
        }

        /// <summary>
        /// Method to validate the Send properties.
        /// </summary>
        /// <param name="xmlInstance">Properties instance</param>
        /// <returns>Validated properties instance</returns>
        private string ValidateTransmitLocation(string xmlInstance)
        {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.LoadXml(xmlInstance);

            // Send locations require fewer fields than receive locations. Namespaces, xpath and
            // the polling settings are not checked here.
            ValidateField(document, "databaseConnectionString");
            string rootTag = ValidateField(document, "rootTag");
            string commandType = ValidateField(document, "commandType");
            ValidateField(document, "mappingSchemaPath");

            XmlNode uriNode = document.SelectSingleNode("Config/uri");
            if (uriNode == null)
            {
                uriNode = document.CreateElement("uri");
                document.DocumentElement.AppendChild(uriNode);
            }

            // uri should be of the following format: SQLXML://<rootTag>/commandType
            uriNode.InnerText = "SQLXML://" + rootTag + '/' + commandType;

            return document.OuterXml;
        }

        /// <summary>
        /// Method to validate various fields present in the properties instance.
        /// </summary>
        /// <param name="document">XML document</param>
        /// <param name="partialXPath">XPath to the specific field</param>
        /// <returns>Finally validated field information</returns>
        private string ValidateField(XmlDocument document, string partialXPath)
        {
            // The path is relative to the document, so the root element must be named Config. An
            // empty element counts as missing. Whitespace-only text passes.
            XmlNode node = document.SelectSingleNode("Config/" + partialXPath);

            if (node == null ||
                node.InnerText == string.Empty)
            {
                // The message names the property so the designer can show which field is missing.
                throw new ApplicationException("Transport properties validation failed. " +
                                               "Value for required adapter property \"" + partialXPath + "\" is not specified.");
            }

            return node.InnerText;
        }
	}
}
