/*
 * Contract for producing new Guid values that serve as download ids.
 */
using System;

namespace Downloads
{
    public interface IGuidGenerator
    {
        Guid GetNewGuid();
    }
}
