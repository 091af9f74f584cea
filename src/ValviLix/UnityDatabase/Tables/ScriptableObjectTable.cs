/*
 * Non-generic table asset base that exposes its record type.
 */
using System;
using UnityEngine;

namespace ValviLix.UnityDatabase.Tables
{
    public abstract class ScriptableObjectTable : ScriptableObject
    {
        public abstract Type RecordType { get; }
    }
}
