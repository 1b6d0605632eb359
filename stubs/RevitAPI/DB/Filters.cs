// Stand-in for Revit's API (Autodesk.Revit.DB): element filters and the filtered collector, which
// run over the document's elements for real. Written from the project's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public abstract partial class ElementFilter
  {
    public abstract bool PassesFilter(Element element);
  }

  public partial class ElementCategoryFilter : ElementFilter
  {
    private readonly ElementId m_category;
    public ElementCategoryFilter(BuiltInCategory category) { m_category = new ElementId((int)category); }
    public override bool PassesFilter(Element element) { return element.Category != null && element.Category.Id == m_category; }
  }

  public partial class ElementClassFilter : ElementFilter
  {
    private readonly Type m_type;
    public ElementClassFilter(Type type) { m_type = type; }
    public override bool PassesFilter(Element element) { return m_type.IsInstanceOfType(element); }
  }

  public partial class ElementParameterFilter : ElementFilter
  {
    private readonly FilterRule m_rule;
    public ElementParameterFilter(FilterRule rule) { m_rule = rule; }
    public override bool PassesFilter(Element element) { return m_rule.ElementPasses(element); }
  }

  public partial class ParameterValueProvider
  {
    private readonly ElementId m_parameter;
    public ParameterValueProvider(ElementId parameter) { m_parameter = parameter; }
    internal Parameter parameterOf(Element e) { return e.parameterById(m_parameter); }
  }

  public abstract partial class FilterRule
  {
    public abstract bool ElementPasses(Element element);
  }

  public abstract partial class FilterNumericRuleEvaluator
  {
    /// <summary>Compares value with the rule's value; sign is negative, zero or positive.</summary>
    internal abstract bool evaluate(int sign);
  }

  public partial class FilterNumericLess : FilterNumericRuleEvaluator { internal override bool evaluate(int s) { return s < 0; } }
  public partial class FilterNumericLessOrEqual : FilterNumericRuleEvaluator { internal override bool evaluate(int s) { return s <= 0; } }
  public partial class FilterNumericEquals : FilterNumericRuleEvaluator { internal override bool evaluate(int s) { return s == 0; } }
  public partial class FilterNumericGreater : FilterNumericRuleEvaluator { internal override bool evaluate(int s) { return s > 0; } }
  public partial class FilterNumericGreaterOrEqual : FilterNumericRuleEvaluator { internal override bool evaluate(int s) { return s >= 0; } }

  /// <summary>Compares a parameter of the rule's storage type with the rule's value.</summary>
  public abstract partial class FilterNumericValueRule : FilterRule
  {
    private readonly ParameterValueProvider m_provider;
    private readonly FilterNumericRuleEvaluator m_evaluator;
    private readonly StorageType m_storageType;

    protected FilterNumericValueRule(ParameterValueProvider valueProvider, FilterNumericRuleEvaluator evaluator, StorageType storageType)
    {
      m_provider = valueProvider;
      m_evaluator = evaluator;
      m_storageType = storageType;
    }

    /// <summary>Negative, zero or positive as the parameter's value is below, at or above the rule's.</summary>
    protected abstract int compare(Parameter p);

    public override bool ElementPasses(Element element)
    {
      Parameter p = m_provider.parameterOf(element);
      if (p == null || p.StorageType != m_storageType) return false;
      return m_evaluator.evaluate(compare(p));
    }
  }

  public partial class FilterIntegerRule : FilterNumericValueRule
  {
    private readonly int m_value;

    public FilterIntegerRule(ParameterValueProvider valueProvider, FilterNumericRuleEvaluator evaluator, int ruleValue)
      : base(valueProvider, evaluator, StorageType.Integer)
    {
      m_value = ruleValue;
    }

    protected override int compare(Parameter p) { return p.AsInteger().CompareTo(m_value); }
  }

  public partial class FilterDoubleRule : FilterNumericValueRule
  {
    private readonly double m_value, m_epsilon;

    public FilterDoubleRule(ParameterValueProvider valueProvider, FilterNumericRuleEvaluator evaluator, double ruleValue, double epsilon)
      : base(valueProvider, evaluator, StorageType.Double)
    {
      m_value = ruleValue;
      m_epsilon = epsilon;
    }

    /// <summary>Values within epsilon of the rule's value count as equal.</summary>
    protected override int compare(Parameter p)
    {
      double d = p.AsDouble() - m_value;
      return Math.Abs(d) <= m_epsilon ? 0 : Math.Sign(d);
    }
  }

  public abstract partial class FilterStringRuleEvaluator
  {
    internal abstract bool evaluate(string value, string ruleValue, StringComparison comparison);
  }

  public partial class FilterStringBeginsWith : FilterStringRuleEvaluator { internal override bool evaluate(string v, string r, StringComparison c) { return v.StartsWith(r, c); } }
  public partial class FilterStringEndsWith : FilterStringRuleEvaluator { internal override bool evaluate(string v, string r, StringComparison c) { return v.EndsWith(r, c); } }
  public partial class FilterStringContains : FilterStringRuleEvaluator { internal override bool evaluate(string v, string r, StringComparison c) { return v.IndexOf(r, c) >= 0; } }
  public partial class FilterStringLess : FilterStringRuleEvaluator { internal override bool evaluate(string v, string r, StringComparison c) { return string.Compare(v, r, c) < 0; } }
  public partial class FilterStringLessOrEqual : FilterStringRuleEvaluator { internal override bool evaluate(string v, string r, StringComparison c) { return string.Compare(v, r, c) <= 0; } }
  public partial class FilterStringEquals : FilterStringRuleEvaluator { internal override bool evaluate(string v, string r, StringComparison c) { return string.Compare(v, r, c) == 0; } }
  public partial class FilterStringGreater : FilterStringRuleEvaluator { internal override bool evaluate(string v, string r, StringComparison c) { return string.Compare(v, r, c) > 0; } }
  public partial class FilterStringGreaterOrEqual : FilterStringRuleEvaluator { internal override bool evaluate(string v, string r, StringComparison c) { return string.Compare(v, r, c) >= 0; } }

  public partial class FilterStringRule : FilterRule
  {
    private readonly ParameterValueProvider m_provider;
    private readonly FilterStringRuleEvaluator m_evaluator;
    private readonly string m_value;
    private readonly bool m_caseSensitive;

    public FilterStringRule(ParameterValueProvider valueProvider, FilterStringRuleEvaluator evaluator, string ruleString, bool caseSensitive)
    {
      m_provider = valueProvider;
      m_evaluator = evaluator;
      m_value = ruleString;
      m_caseSensitive = caseSensitive;
    }

    public override bool ElementPasses(Element element)
    {
      Parameter p = m_provider.parameterOf(element);
      if (p == null || p.StorageType != StorageType.String || p.AsString() == null) return false;
      return m_evaluator.evaluate(p.AsString(), m_value, m_caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
    }
  }

  /// <summary>Collects the document's elements (those owned by a view, with a view id) through filters.</summary>
  public partial class FilteredElementCollector : IEnumerable<Element>
  {
    private readonly List<Func<Element, bool>> m_filters = new List<Func<Element, bool>>();
    private readonly Document m_document;

    public FilteredElementCollector(Document document) { m_document = document; }

    /// <summary>The elements shown in the view: those that the host placed in it.</summary>
    public FilteredElementCollector(Document document, ElementId viewId) : this(document)
    {
      // In this stub, an id of an element that is not a view fails here with an
      // InvalidCastException, while Revit throws its own ArgumentException for such an id.
      View view = (View)document.get_Element(viewId);
      m_filters.Add(e => view.ShownElements.Contains(e.Id));
    }

    /// <summary>Classes that exist only in the API, such as ModelLine, are refused.</summary>
    public FilteredElementCollector OfClass(Type type)
    {
      // Revit refuses other API-only subclasses as well, such as room and detail curve classes,
      // but this stub names only ModelLine.
      if (!typeof(Element).IsAssignableFrom(type) || type == typeof(ModelLine))
        throw new Autodesk.Revit.Exceptions.ArgumentException("Input type(" + type.Name + ") is not in Revit's native object model.");
      return WherePasses(new ElementClassFilter(type));
    }

    public FilteredElementCollector OfCategory(BuiltInCategory category) { return WherePasses(new ElementCategoryFilter(category)); }

    public FilteredElementCollector WherePasses(ElementFilter filter)
    {
      m_filters.Add(filter.PassesFilter);
      return this;
    }

    public FilteredElementCollector WhereElementIsNotElementType() { m_filters.Add(e => !(e is ElementType)); return this; }

    /// <summary>
    /// With no filter added, this stub hands back every element of the document, while Revit throws
    /// when a collector with no filter applied is iterated or read.
    /// </summary>
    private IEnumerable<Element> passing() { return m_document.Elements.Where(e => m_filters.All(f => f(e))).ToList(); }

    public IList<Element> ToElements() { return passing().ToList(); }
    public FilteredElementIterator GetElementIterator() { return new FilteredElementIterator(passing().ToList()); }
    public IEnumerator<Element> GetEnumerator() { return passing().GetEnumerator(); }
    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
  }

  public partial class FilteredElementIterator
  {
    private readonly List<Element> m_items;
    private int m_index = -1;
    internal FilteredElementIterator(List<Element> items) { m_items = items; }
    public void Reset() { m_index = -1; }
    public bool MoveNext() { return ++m_index < m_items.Count; }
    public Element Current { get { return m_items[m_index]; } }
  }
}
