// Stand-in for ODP.NET's OracleParameter, its collection and OracleDbType (see
// OracleConnection.cs). A value that is an array gives one value per run of an array-bound
// command.
using System;
using System.Collections.Generic;
using System.Data;

namespace Oracle.ManagedDataAccess.Client
{
    public enum OracleDbType
    {
        Char,
        Double,
        Varchar2
    }

    /// <summary>
    /// PostgreSQL takes each value's type from the value itself, so the Oracle type, size and
    /// direction that the constructors are given are not kept; every parameter is an input.
    /// </summary>
    public class OracleParameter : IDisposable
    {
        public OracleParameter(string tcName, object toValue)
        {
            ParameterName = tcName;
            Value = toValue;
        }

        public OracleParameter(string tcName, OracleDbType tnType)
        {
            ParameterName = tcName;
        }

        public OracleParameter(string tcName, OracleDbType tnType, int tnSize) : this(tcName, tnType)
        {
        }

        public OracleParameter(string tcName, OracleDbType tnType, int tnSize, ParameterDirection tnDirection) : this(tcName, tnType)
        {
        }

        public OracleParameter(string tcName, OracleDbType tnType, object toValue, ParameterDirection tnDirection) : this(tcName, toValue)
        {
        }

        /// <summary>
        /// The name, with or without the colon of its placeholder.
        /// </summary>
        public string ParameterName { get; set; }

        public object Value { get; set; }

        public void Dispose()
        {
        }
    }

    public class OracleParameterCollection : List<OracleParameter>
    {
        public new OracleParameter Add(OracleParameter loParameter)
        {
            base.Add(loParameter);
            return loParameter;
        }

        public OracleParameter Add(string tcName, object toValue)
        {
            return Add(new OracleParameter(tcName, toValue));
        }
    }
}
