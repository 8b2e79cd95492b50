/*
 * Produces a new Guid on each call through the id-generator interface.
 */
using System;

namespace Downloads
{
    public class GuidGenerator : IGuidGenerator
    {
        public Guid GetNewGuid()
        {
            return Guid.NewGuid();
        }
    }
}
