// Stand-in for Revit's API (Autodesk.Revit.DB.ExtensibleStorage): schemas and the entities that
// elements keep in memory. Written from the project's calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
  public enum AccessLevel { Public, Vendor, Application }

  public partial class Field
  {
    internal Field(string name, Type valueType, Type containerType) { FieldName = name; ValueType = valueType; ContainerType = containerType; }
    public string FieldName { get; }
    public Type ValueType { get; }
    /// <summary>Null for a simple field, typeof(IList&lt;&gt;) for an array field.</summary>
    public Type ContainerType { get; }
    public string Documentation { get; internal set; } = "";
    public UnitType UnitType { get; internal set; } = UnitType.UT_Undefined;
  }

  public partial class Schema
  {
    internal readonly List<Field> m_fields = new List<Field>();
    internal static readonly Dictionary<Guid, Schema> s_registered = new Dictionary<Guid, Schema>();

    internal Schema(Guid guid) { GUID = guid; }

    public Guid GUID { get; }
    public string SchemaName { get; internal set; }
    public string VendorId { get; internal set; }
    public AccessLevel ReadAccessLevel { get; internal set; }
    public AccessLevel WriteAccessLevel { get; internal set; }
    public IList<Field> ListFields() { return m_fields.ToList(); }
    public Field GetField(string name) { return m_fields.FirstOrDefault(f => f.FieldName == name); }
    /// <summary>The schema registered in the session under that GUID, or null.</summary>
    public static Schema Lookup(Guid guid) { Schema s; return s_registered.TryGetValue(guid, out s) ? s : null; }

  }

  public partial class FieldBuilder
  {
    internal readonly Field m_field;
    internal FieldBuilder(Field field) { m_field = field; }
    public FieldBuilder SetDocumentation(string documentation) { m_field.Documentation = documentation; return this; }
    public FieldBuilder SetUnitType(UnitType unitType) { m_field.UnitType = unitType; return this; }
  }

  public partial class SchemaBuilder
  {
    private readonly Schema m_schema;
    public SchemaBuilder(Guid guid) { m_schema = new Schema(guid); }
    public SchemaBuilder SetSchemaName(string name) { m_schema.SchemaName = name; return this; }
    public SchemaBuilder SetVendorId(string vendorId) { m_schema.VendorId = vendorId; return this; }
    public SchemaBuilder SetReadAccessLevel(AccessLevel level) { m_schema.ReadAccessLevel = level; return this; }
    public SchemaBuilder SetWriteAccessLevel(AccessLevel level) { m_schema.WriteAccessLevel = level; return this; }
    /// <summary>
    /// This stub takes any value type for a field, while Revit refuses a type that is outside the
    /// set its extensible storage supports.
    /// </summary>
    public FieldBuilder AddSimpleField(string name, Type type) { return add(new Field(name, type, null)); }
    public FieldBuilder AddArrayField(string name, Type type) { return add(new Field(name, type, typeof(IList<>))); }

    private FieldBuilder add(Field f)
    {
      if (m_schema.GetField(f.FieldName) != null) throw new Autodesk.Revit.Exceptions.ArgumentException("The field " + f.FieldName + " exists already.");
      m_schema.m_fields.Add(f);
      return new FieldBuilder(f);
    }

    /// <summary>Registers the schema in the session; a GUID that is registered already is refused, as in Revit.</summary>
    public Schema Finish()
    {
      if (Schema.s_registered.ContainsKey(m_schema.GUID)) throw new Autodesk.Revit.Exceptions.ArgumentException("A schema with this GUID exists already.");
      return Schema.s_registered[m_schema.GUID] = m_schema;
    }
  }

  /// <summary>The values of a schema's fields; an entity made without a schema is not valid.</summary>
  public partial class Entity
  {
    private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

    public Entity() { }
    public Entity(Schema schema) { Schema = schema; }

    public Schema Schema { get; }
    public bool IsValid() { return Schema != null; }

    /// <summary>
    /// This stub sets a floating-point field without units, while Revit requires the overload that
    /// takes a DisplayUnitType for a field whose unit type is defined.
    /// </summary>
    public void Set<FieldType>(string fieldName, FieldType value)
    {
      field(fieldName, typeof(FieldType));
      m_values[fieldName] = copy(value);
    }

    public FieldType Get<FieldType>(string fieldName)
    {
      field(fieldName, typeof(FieldType));
      object value;
      if (!m_values.TryGetValue(fieldName, out value)) return default(FieldType);
      return (FieldType)copy(value);
    }

    private Field field(string fieldName, Type type)
    {
      if (!IsValid()) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The entity is not valid.");
      Field f = Schema.GetField(fieldName);
      if (f == null) throw new Autodesk.Revit.Exceptions.ArgumentException("The schema has no field " + fieldName + ".");
      Type expected = f.ContainerType == null ? f.ValueType : typeof(IList<>).MakeGenericType(f.ValueType);
      if (type != expected) throw new Autodesk.Revit.Exceptions.ArgumentException("The field " + fieldName + " holds " + expected.Name + ", not " + type.Name + ".");
      return f;
    }

    /// <summary>Lists are stored and handed out as copies, as a stored value does not follow the caller's list.</summary>
    private static object copy(object value)
    {
      var list = value as System.Collections.IList;
      if (list == null) return value;
      var result = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(value.GetType().GetInterfaces().First(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>)).GetGenericArguments()[0]));
      foreach (object o in list) result.Add(o);
      return result;
    }
  }
}
