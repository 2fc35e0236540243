/*
 * Builds a WCF client channel for contract T over unsecured net.tcp and gives each operation a
 * serializer behavior that adds the operation's known types. The endpoint address is made from the
 * host, the port and the contract type's name. Apply must run before CreateChannel, while the
 * endpoint description can still be changed. KNmHsuelService.Open calls the same Apply on its own
 * endpoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress(string.Format("net.tcp://{0}:{1}/{2}", host, port, typeof(T).Name)));
            KnownTypesBehavior.Apply(factory.Endpoint);
            Channel = factory.CreateChannel();
        }
    }

    // Mono's message formatter ignores an operation's [ServiceKnownType] on synchronous operations:
    // this behavior hands the operation's KnownTypes to every serializer it creates.
    public class KnownTypesBehavior : DataContractSerializerOperationBehavior
    {
        readonly OperationDescription operation;

        KnownTypesBehavior(OperationDescription operation) : base(operation)
        {
            this.operation = operation;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            // Union drops duplicates, so a type already in knownTypes is passed only once.
            return base.CreateSerializer(type, name, ns, knownTypes.Union(operation.KnownTypes).ToList());
        }

        public static void Apply(ServiceEndpoint endpoint)
        {
            foreach (var operation in endpoint.Contract.Operations)
            {
                // Removing the default behavior first leaves this one as the operation's only
                // data-contract serializer behavior.
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownTypesBehavior(operation));
            }
        }
    }
}
