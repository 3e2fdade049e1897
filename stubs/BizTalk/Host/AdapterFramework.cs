// Stand-in for BizTalk Server's Microsoft.BizTalk.Adapter.Framework: the interfaces through which the
// BizTalk administration tools ask an adapter for its configuration schemas, check a configuration
// and browse its services.
using Microsoft.BizTalk.Component.Interop;

namespace Microsoft.BizTalk.Adapter.Framework
{
    public enum ConfigType
    {
        ReceiveHandler,
        ReceiveLocation,
        TransmitHandler,
        TransmitLocation
    }

    public enum Result
    {
        Success
    }

    public interface IAdapterConfig
    {
        string GetConfigSchema(ConfigType type);
        Result GetSchema(string xsdLocation, string xsdNamespace, out string xsdSchema);
    }

    public interface IStaticAdapterConfig
    {
        string[] GetServiceDescription(string[] wsdls);
        string GetServiceOrganization(IPropertyBag endPointConfiguration, string NodeIdentifier);
    }

    public interface IAdapterConfigValidation
    {
        string ValidateConfiguration(ConfigType configType, string xmlInstance);
    }
}
