/*
 * Exception that records the service type given at construction and exposes it read-only.
 */
using System;
using Commons;

namespace FenraNex
{
    public class UnauthorizedException : Exception
    {
        public UnauthorizedException( ServiceType src )
        {
            Service = src;
        }

        public ServiceType Service { get; private set; }
    }
}
