/*
 * Codes for the width of values stored in a road path blob.
 */
using System;

namespace AddressQuery
{
    public enum RoadPathBlobType
    {
        Null = 0x00,
        Byte = 0x01,
        Short = 0x02,
        Int = 0x03,
    };
} // Namespace AddressQuery
