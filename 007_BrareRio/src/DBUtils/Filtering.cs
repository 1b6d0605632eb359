/*
 * Builds Revit element filters and element lists from one shared comparison enum. The enum maps to
 * localized labels and back through the shared resource provider, and to Revit numeric or string
 * rule evaluators. The createParameterFilter overloads pair an evaluator with a value provider for
 * a built-in parameter and wrap the typed rule in an ElementParameterFilter. The collector helpers
 * gather elements by class and category, or the non-type elements of a view, into a list or
 * ElementSet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;

namespace BrareRio.DBUtils
{
	using Type = System.Type;

	public static class Filtering
	{
		/// <summary>
		/// Numeric evaluators accept only the five ordering members, while string evaluators accept
		/// all eight.
		/// </summary>
		public enum NumericComparisonType
		{
			BeginsWith,
			EndsWith,
			Contains,
			Less,
			LessOrEqual,
			Equal,
			Greater,
			GreaterOrEqual
		}

		/// <summary>
		/// BeginsWith, EndsWith and Contains have no label here and fall through to the
		/// ArgumentException.
		/// </summary>
		public static String comparisonTypeToString(NumericComparisonType compType)
		{
			ResourceProvider resMgr = PureMgdUtilsResourceMgr.instance().getProvider();
			switch (compType)
			{
				case NumericComparisonType.Less:
					return resMgr.GetString("Less_than");
				case NumericComparisonType.LessOrEqual:
					return resMgr.GetString("Less_or_Equal_to");
				case NumericComparisonType.Equal:
					return resMgr.GetString("Equal_to");
				case NumericComparisonType.Greater:
					return resMgr.GetString("Greater_than");
				case NumericComparisonType.GreaterOrEqual:
					return resMgr.GetString("Greater_or_Equal_to");
				default:
					throw new ArgumentException("Unhandled NumericComparisonType", "compType");
			}
		}

		/// <summary>
		/// Compares the input against each localized label in turn, so only text produced under the
		/// same resources is recognised; anything else throws.
		/// </summary>
		public static NumericComparisonType stringToComparisonType(String compTypeString)
		{
			ResourceProvider resMgr = PureMgdUtilsResourceMgr.instance().getProvider();
			if (compTypeString == resMgr.GetString("Less_than"))
				return NumericComparisonType.Less;
			if (compTypeString == resMgr.GetString("Less_or_Equal_to"))
				return NumericComparisonType.LessOrEqual;
			if (compTypeString == resMgr.GetString("Equal_to"))
				return NumericComparisonType.Equal;
			if (compTypeString == resMgr.GetString("Greater_than"))
				return NumericComparisonType.Greater;
			if (compTypeString == resMgr.GetString("Greater_or_Equal_to"))
				return NumericComparisonType.GreaterOrEqual;
			throw new ArgumentException("Unhandled NumericComparisonType", "compType");
		}

		/// <summary>
		/// The built-in parameter's enum value becomes the ElementId the value provider reads;
		/// string-only comparison types throw in createNumericEvaluator.
		/// </summary>
		public static ElementParameterFilter createParameterFilter(
			BuiltInParameter param,
			NumericComparisonType compType,
			int val)
		{
			ElementId paramId = new ElementId((int)param);
			ParameterValueProvider pvp = new ParameterValueProvider(paramId);
			FilterNumericRuleEvaluator ruleEval = createNumericEvaluator(compType);
			FilterIntegerRule rule = new FilterIntegerRule(pvp, ruleEval, val);
			return new ElementParameterFilter(rule);
		}

		public static ElementParameterFilter createParameterFilter(
			BuiltInParameter param,
			NumericComparisonType compType,
			double val)
		{
			// Values closer than this to val count as equal, e.g. 3.00000000005 passes an Equal
			// test against 3.0.
			double epsilon = 1e-10;
			return createParameterFilter(param, compType, val, epsilon);
		}

		public static ElementParameterFilter createParameterFilter(
			BuiltInParameter param,
			NumericComparisonType compType,
			double val,
			double epsilon)
		{
			ElementId paramId = new ElementId((int)param);
			ParameterValueProvider pvp = new ParameterValueProvider(paramId);
			FilterNumericRuleEvaluator ruleEval = createNumericEvaluator(compType);
			FilterDoubleRule rule = new FilterDoubleRule(pvp, ruleEval, val, epsilon);
			return new ElementParameterFilter(rule);
		}

		public static ElementParameterFilter createParameterFilter(
			BuiltInParameter param,
			NumericComparisonType compType,
			string val)
		{
			ElementId paramId = new ElementId((int)param);
			ParameterValueProvider pvp = new ParameterValueProvider(paramId);
			FilterStringRuleEvaluator ruleEval = createStringEvaluator(compType);
			// The final true makes the comparison case-sensitive, so "wall" does not pass Equal
			// against "Wall".
			FilterStringRule rule = new FilterStringRule(pvp, ruleEval, val, true);
			return new ElementParameterFilter(rule);
		}

		private static FilterNumericRuleEvaluator createNumericEvaluator(NumericComparisonType compType)
		{
			switch (compType)
			{
				case NumericComparisonType.Less:
					return new FilterNumericLess();
				case NumericComparisonType.LessOrEqual:
					return new FilterNumericLessOrEqual();
				case NumericComparisonType.Equal:
					return new FilterNumericEquals();
				case NumericComparisonType.Greater:
					return new FilterNumericGreater();
				case NumericComparisonType.GreaterOrEqual:
					return new FilterNumericGreaterOrEqual();
				default:
					throw new ArgumentException("Unhandled ComparisonType", "compType");
			}
		}

		private static FilterStringRuleEvaluator createStringEvaluator(NumericComparisonType compType)
		{
			// The enumeration also holds comparison types that are only meaningful
			// for string rule evaluation (BeginsWith, EndsWith, Contains)
			switch (compType)
			{
				case NumericComparisonType.BeginsWith:
					return new FilterStringBeginsWith();
				case NumericComparisonType.EndsWith:
					return new FilterStringEndsWith();
				case NumericComparisonType.Contains:
					return new FilterStringContains();
				case NumericComparisonType.Less:
					return new FilterStringLess();
				case NumericComparisonType.LessOrEqual:
					return new FilterStringLessOrEqual();
				case NumericComparisonType.Equal:
					return new FilterStringEquals();
				case NumericComparisonType.Greater:
					return new FilterStringGreater();
				case NumericComparisonType.GreaterOrEqual:
					return new FilterStringGreaterOrEqual();
				default:
					throw new ArgumentException("Unhandled ComparisonType", "compType");
			}
		}

		// Get all elements of a specific class & category using FilteredElementCollector
		// - If derivedClassesPass is true, elements of classes derived from elementClass
		//   are kept as well; otherwise only elements of exactly elementClass are returned.
		// - If the collector rejects elementClass in OfClass, the elements are collected
		//   by category only and the class check is done afterwards.
		public static IList<Element> getElementsOfClassAndCategory(Type elementClass,
			BuiltInCategory category, Document doc, bool derivedClassesPass)
		{
			FilteredElementCollector collector = new FilteredElementCollector(doc);

			bool usedClassParam = true;
			IList<Element> elements;
			try
			{
				elements = collector.OfClass(elementClass).OfCategory(category).ToElements();
			}
			catch (Autodesk.Revit.Exceptions.ArgumentException)
			{
				// A fresh collector is built so the retry starts with no filters applied;
				// usedClassParam records that the class check must now be done by hand.
				collector = new FilteredElementCollector(doc);
				elements = collector.OfCategory(category).ToElements();
				usedClassParam = false;
			}

			// When OfClass succeeded, the collector has already applied the class filter, so only
			// the fallback path needs this check.
			if (derivedClassesPass && !usedClassParam)
			{
				// The class filter could not be applied by the collector, so keep only
				// elements of elementClass or of classes derived from it.
				List<Element> wrongClassElements = new List<Element>();
				// Mismatches are gathered first and removed in a second loop because removing from
				// the list while enumerating it would break the foreach.
				foreach (Element e in elements)
				{
					if (e.GetType() != elementClass && e.GetType().IsSubclassOf(elementClass) == false)
						wrongClassElements.Add(e);
				}
				foreach (Element e in wrongClassElements)
				{
					elements.Remove(e);
				}
			}
				
			// Runs on both paths: exact type equality drops any subclass elements the collector
			// returned, so only elements whose runtime type is exactly elementClass remain.
			if (!derivedClassesPass)
			{
				List<Element> wrongClassElements = new List<Element>();
				// Eliminate elements of other classes
				foreach (Element e in elements)
				{
					if (e.GetType() != elementClass)
						wrongClassElements.Add(e);
				}
				foreach (Element e in wrongClassElements)
				{
					elements.Remove(e);
				}
			}

			if (elements == null)
				elements = new List<Element>();
			return elements;
		}

		public static void getElementsInView(Document doc, View view, ref ElementSet ss)
		{
			// Passing the view id limits collection to that view, and WhereElementIsNotElementType
			// keeps element types out of the set.
			FilteredElementCollector allInView = new FilteredElementCollector(doc, view.Id);
			allInView.WhereElementIsNotElementType();
			FilteredElementIterator iterator = allInView.GetElementIterator();
			iterator.Reset();
			while (iterator.MoveNext())
			{
				Element element = iterator.Current;
				// Inserts into the caller's set, so elements already in ss stay and repeated calls
				// accumulate.
				ss.Insert(element);
			}
		}

		public static ElementSet getElementsInActiveView(Document doc)
		{
			ElementSet ss = new ElementSet();
			getElementsInView(doc, doc.ActiveView, ref ss);
			return ss;
		}
	}

}
