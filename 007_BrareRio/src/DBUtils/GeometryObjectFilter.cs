/*
 * Filters for geometry objects with an optional inversion of the result. GeometryObjectFilterBase
 * applies Inverted to the subclass answer. EdgeOrthogonalityFilter tests edge direction against a
 * direction measured in a plane, and GeneratingElementFilter matches an edge's reference to a
 * given element. Both subclasses throw on objects they cannot judge.
 */
using Autodesk.Revit.DB;


namespace BrareRio.DBUtils
{
  public abstract class GeometryObjectFilterBase : IGeometryObjectFilter
  {
    private bool m_inverted = false;
    public bool Inverted { get { return m_inverted; } set { m_inverted = value; } }

    public GeometryObjectFilterBase(){}

    protected abstract bool subPassesFilter(GeometryObject geo);

    /// <summary>
    /// Inversion applies only to a returned answer; an exception from subPassesFilter propagates
    /// unchanged, and the collector then drops the object whether or not the filter is inverted.
    /// </summary>
    public bool passesFilter(GeometryObject geo)
    {
      bool passes = subPassesFilter(geo);
      if ( ! m_inverted ) return passes;
      return ! passes;
    }
  }


  public class EdgeOrthogonalityFilter : GeometryObjectFilterBase
  {
    private XYZ m_direction = null;
    private XYZ m_normal    = null;
    /// <summary>
    /// Applied to each edge curve before testing, so edges in symbol coordinates can be judged in
    /// another frame.
    /// </summary>
    private Transform m_geometryTransformation = Transform.Identity;

    public Transform GeometryTransformation { set { m_geometryTransformation = value; } }

    public EdgeOrthogonalityFilter(XYZ direction, XYZ normal)
    {
      m_direction = direction.Normalize();
      m_normal    = normal.Normalize();
      if( m_normal==null || m_direction==null ) throw new System.ArgumentNullException();
      if( m_direction.IsAlmostEqualTo(m_normal) ) throw new System.ArgumentException("Direction must not be equal to plane normal.");
    }
    protected override bool subPassesFilter(GeometryObject geo)
    {
      if( geo==null ) throw new System.ArgumentNullException();
      Edge edge = geo as Edge;
      if( edge==null ) throw new System.Exception("EdgeOrthogonalityFilter can filter Edges only.");
      Curve baseCurve = edge.AsCurve();
      Curve curve = baseCurve.get_Transformed(m_geometryTransformation);
      Line line = curve as Line;
      Arc arc = curve as Arc;
      if(line!=null)
      {
        // Angle is measured in the plane with normal m_normal; a line passes at a quarter or
        // three-quarter turn from m_direction, that is, perpendicular in either sense.
        double angle = m_direction.AngleOnPlaneTo(line.Direction, m_normal);
        if( BrareRio.Utils.Math.isEqual(angle, System.Math.PI/2) ||
            BrareRio.Utils.Math.isEqual(angle, System.Math.PI*3/2))
        {
          return true;
        }
        return false;
      }
      else if( arc!=null && arc.IsCyclic)
      {
        // A closed arc passes when it lies in a plane parallel to the reference plane.
        return GeometryHelper.isParallel(arc.Normal, m_normal);
      }
      throw new System.Exception("EdgeOrthogonalityFilter can filter Edges of type Line only.");
    }
  }


  public class GeneratingElementFilter : GeometryObjectFilterBase
  {
    private Element m_generatingElement = null;
    public GeneratingElementFilter() { }
    public GeneratingElementFilter(Element elem)
    {
      if(elem==null) throw new System.ArgumentNullException();
      m_generatingElement = elem;
    }

    public void setGeneratingElement(Element elem) { m_generatingElement = elem; }

    protected override bool subPassesFilter(GeometryObject geo)
    {
      if(geo==null) throw new System.ArgumentNullException();
      if(m_generatingElement==null) throw new System.Exception("Generating element is null.");

      Reference reference = null;
      // Only edges carry a reference here; any other geometry type throws, which the collector
      // treats as failing.
      if(geo is Edge)
        reference = ((Edge)geo).Reference;

      if(reference==null)
        throw new System.Exception("Failed to determine geometry Rference.");

      // Passes when the edge's reference points to the same element id as the stored element.
      if( reference.ElementId == m_generatingElement.Id )
        return true;
      return false;
    }
  }
}
