/*
 * Builds WCF client channels for contract T over net.tcp with transport security. The same Aplicar
 * call is made on the contract of the AppServer host, so both ends build their serializers from
 * the same known-type lists. Each operation's default DataContract serializer behavior is replaced
 * by one that feeds the serializer the operation's own KnownTypes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        ChannelFactory<T> factory;

        public ServiceWrapper(string pStServidor, string pStPuerto)
        {
            factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.Transport), new EndpointAddress("net.tcp://" + pStServidor + ":" + pStPuerto + "/KNmTprotWCF"));
            // Runs in the constructor, before any channel is created, while the factory is still
            // unopened and its contract description can still be changed.
            KnownTypesSerializerBehavior.Aplicar(factory.Endpoint.Contract);
        }

        public T Channel
        {
            // Each read creates a new channel from the one shared factory, and the caller owns
            // that channel.
            get { return factory.CreateChannel(); }
        }
    }

    /// <summary>
    /// Pasa los tipos conocidos de cada operacion al serializador: Mono ignora
    /// [ServiceKnownType] en las operaciones sincronas.
    /// </summary>
    public class KnownTypesSerializerBehavior : DataContractSerializerOperationBehavior
    {
        OperationDescription operation;

        public KnownTypesSerializerBehavior(OperationDescription pOperation) : base(pOperation)
        {
            this.operation = pOperation;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            // The knownTypes argument is ignored; the operation's KnownTypes collection is passed
            // in its place.
            return base.CreateSerializer(type, name, ns, this.operation.KnownTypes);
        }

        public static void Aplicar(ContractDescription pContrato)
        {
            foreach (OperationDescription lObjOperacion in pContrato.Operations)
            {
                // The default instance is removed so that only the replacement applies a
                // serializer to this operation.
                lObjOperacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                lObjOperacion.Behaviors.Add(new KnownTypesSerializerBehavior(lObjOperacion));
            }
        }
    }
}
