/*
 * Signals that an object at a service was deleted, carrying the service, object id and type.
 * Message is composed from these on each read, with "null" shown when Service is null.
 */
using Commons;
using System;

namespace FenraNex.Services
{
    public class ObjectDeletedException : Exception
    {
        public ObjectDeletedException( ServiceType service , string objectId = null , string objectType = null )
        {
            Service = service;
            ObjectId = objectId;
            ObjectType = objectType;
        }

        public override string Message
        {
            get { return "Object id:" + ObjectId + " type:" + ObjectType + " from:" + (Service != null ? Service.Name : "null"); }
        }

        public ServiceType Service { get; private set; }

        public string ObjectId { get; set; }
        public string ObjectType { get; set; }
    }
}
