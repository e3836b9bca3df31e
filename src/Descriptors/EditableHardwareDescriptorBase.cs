/*
 * Keeps a hardware descriptor in two forms: a serializable one (Id, Name, Enabled, DeviceType,
 * ConnectionStr, a string-keyed Data dictionary, NestIndexes) and an editable one with a typed
 * Connection plus the typed properties that subclasses add. UpdateEditableData copies the
 * serializable form into the typed properties, and UpdateSerializableData copies them back.
 * Subclasses override both and call the base first. Loading goes through the constructor that
 * takes IHardwareSerializableDescriptor. Before saving, UpdateSerializableData must run, or
 * ConnectionStr and Data keep stale contents.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GALMEZA.Extensions;
using GALMEZA.MVVM;
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GALMEZA.CommonModels.Connection;

namespace GALMEZA.Hardware.Descriptors
{
    public abstract class EditableHardwareDescriptorBase<TConn> : BindableBase, IEditableHardwareDescriptor
        where TConn : class, IConnectionDescriptor
    {
        private TConn? _connection;
        private bool _enabled;
        private int _id;
        private string _name;

        /// <summary>
        /// Exposes the same connection as the interface type, for code that does not know TConn.
        /// </summary>
        public IConnectionDescriptor ConnectionObj => _connection;
        public HardwareDeviceType DeviceType { get; private set; }
        public string ConnectionStr { get; private set; }
        public Dictionary<string, object> Data { get; private set; }

        /// <summary>
        /// Left out of JSON; the connection is persisted only as ConnectionStr.
        /// </summary>
        [JsonIgnore]
        public TConn? Connection
        {
            get => _connection;
            set => SetProperty(ref _connection, value);
        }

        public bool Enabled
        {
            get => _enabled;
            set => SetProperty(ref _enabled, value);
        }

        public int Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        public string Name
        {
            get => _name; 
            set => SetProperty(ref _name, value);
        }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public List<int> NestIndexes { get; }

        /// <summary>
        /// Creates a fresh descriptor with Id -1, an empty name and an empty connection string. The
        /// derived constructor assigns Connection afterwards.
        /// </summary>
        public EditableHardwareDescriptorBase(HardwareDeviceType deviceType)
        {
            Id = -1;
            Name = string.Empty;
            Enabled = false;
            Data = new Dictionary<string, object>();
            DeviceType = deviceType;
            ConnectionStr = string.Empty;
            NestIndexes = new List<int>();
        }

        public EditableHardwareDescriptorBase(IHardwareSerializableDescriptor basedOn)
        {
            Id = basedOn.Id;
            Name = basedOn.Name;
            Enabled = basedOn.Enabled;
            // Data and NestIndexes are assigned by reference. This descriptor and basedOn
            // therefore share the same dictionary and list, so SetDataValue calls made here are
            // visible through basedOn.
            Data = basedOn.Data;
            DeviceType = basedOn.DeviceType;
            ConnectionStr = basedOn.ConnectionStr;
            NestIndexes = basedOn.NestIndexes;
            // This is a virtual call from a constructor. The most-derived override runs now,
            // before any derived constructor body, so overrides can rely only on what this
            // constructor has set and on static or const keys.
            UpdateEditableData();
        }

        public virtual void UpdateEditableData()
        {
            Connection = GetConnectionDescriptor();
        }

        public virtual void UpdateSerializableData()
        {
            // Refreshes only ConnectionStr from Connection; subclasses write their own Data keys
            // after calling this.
            ConnectionStr = Connection.ToConnectionString();
        }

        private TConn? GetConnectionDescriptor()
        {
            // An empty or whitespace ConnectionStr gives a null Connection rather than an error.
            if (string.IsNullOrWhiteSpace(ConnectionStr))
            {
                return null;
            }

            // A result of another connection type, or null, throws; the stored string must
            // describe the TConn that the subclass expects.
            if (!(ConnectionParser.GetConnectionData(ConnectionStr) is TConn conn))
            {
                throw new InvalidOperationException($"Could not get a valid connection descriptor of type \"{typeof(TConn)}\".");
            }
            return conn;
        }

        protected bool TryGetDataConnection<UConn>(string key, out UConn? connDescriptor) where UConn : class, IConnectionDescriptor
        {
            // GetDataValue throws on a missing key, so this returns false only when the stored
            // string does not parse to a UConn.
            if (ConnectionParser.GetConnectionData(GetDataValue<string>(key)) is UConn conn)
            {
                connDescriptor = conn;
                return true;
            }

            connDescriptor = null;
            return false;
        }

        protected void SetDataConnection<UConn>(string key, UConn connDescriptor) where UConn : class, IConnectionDescriptor
        {
            SetDataValue(key, connDescriptor.ToConnectionString());
        }

        public T GetDataValue<T>(string key)
        {
            if (Data == null)
            {
                throw new InvalidOperationException($"{nameof(Data)} dictionary is not initialized.");
            }
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentException($"'{nameof(key)}' cannot be null or whitespace.", nameof(key));
            }

            // The lookup uses the key after FirstCharToLower. SetDataValue and the ContainsKey
            // check in GetDataValueOrDefault use the key exactly as given.
            key = key.FirstCharToLower();
            if (!Data.TryGetValue(key, out object? val))
            {
                throw new InvalidOperationException($"Node with key \"{key}\" is not present in the dictionary.");
            }

            // Strings are tried first, so even a request with T = string goes through Parse<T>.
            // Next comes a value already of type T, then a Json.NET token converted with
            // ToObject<T>.
            if (val is string str)
            {
                return str.Parse<T>();
            }

            if (val is T res)
            {
                return res;
            }

            if (val is JToken tok)
            {
                return tok.ToObject<T>();
            }

            // For example, a boxed long 5 requested as int misses the three branches above and
            // reaches this one, so its text "5" is parsed as int. A reference type that reaches
            // this point throws below.
            if (typeof(T).IsValueType)
            {
                //Best effort conversion
                return val.ToString().Parse<T>();
            }

            throw new InvalidOperationException($"Could not parse value of type {val.GetType()} to {typeof(T)}");
        }

        public T? GetDataValueOrDefault<T>(string key, T? defaultValue = default)
        {
            if (Data == null)
            {
                throw new InvalidOperationException($"{nameof(Data)} dictionary is not initialized.");
            }
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentException($"'{nameof(key)}' cannot be null or whitespace.", nameof(key));
            }

            // A missing key returns defaultValue with no conversion. This check does not apply
            // FirstCharToLower, so the key must match the stored spelling.
            if (Data.ContainsKey(key) == false)
            {
                return defaultValue;
            }

            //Key exists, safe to fail
            T? res;
            try
            {
                // Any exception from GetDataValue, including a failed parse, is caught, and
                // defaultValue is returned instead.
                res = GetDataValue<T>(key);
            }
            catch (Exception)
            {
                //Parsing failed, returning default value
                return defaultValue;
            }
            return res;
        }

        public void SetDataValue<T>(string key, T newValue)
        {
            if (Data == null)
            {
                throw new InvalidOperationException($"{nameof(Data)} dictionary is not initialized.");
            }
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentException($"'{nameof(key)}' cannot be null or whitespace.", nameof(key));
            }

            // Stores newValue as the object it is, without conversion; GetDataValue deals with its
            // runtime type when reading.
            Data.AddOrReplace(key, newValue);
        }
    }
}
