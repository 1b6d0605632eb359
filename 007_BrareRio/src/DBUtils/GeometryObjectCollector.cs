/*
 * Gathers edges, faces or non-empty solids from a Revit GeometryElement and keeps only those
 * passing every registered filter. collectGeometryObjects calls the subclass's
 * subCollectGeometryObjects for candidates and then runs each candidate through the filters in the
 * order added, so a candidate needs every filter to pass. Each subclass first looks at solids
 * directly in the element. Only when that finds nothing, and the standalone flag is set, does it
 * look one level into geometry instances. There it reads symbol geometry, optionally transformed
 * into instance coordinates. Both flags are read at collection time, so they must be set before
 * collecting.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;


namespace BrareRio.DBUtils
{
  public abstract class GeometryObjectCollector
  {
    /// <summary>
    /// Filters run in insertion order; duplicates are kept and run twice.
    /// </summary>
    private List<IGeometryObjectFilter>   m_filters = new List<IGeometryObjectFilter>();
    /// <summary>
    /// When set, symbol geometry is requested with the instance transform so results come out in
    /// instance coordinates.
    /// </summary>
    private bool m_convertFromSymbolToInstanceCoordinates = false;
    /// <summary>
    /// Enables the fallback into geometry instances when the element itself yields nothing.
    /// </summary>
    private bool m_collectSymbolGeometryIfStandalone      = true;

    protected abstract IList<GeometryObject> subCollectGeometryObjects(GeometryElement geometryElement);

    protected GeometryObjectCollector(){}

    public void addFilter(IGeometryObjectFilter filter)
    {
      m_filters.Add(filter);
    }

    /// <summary>
    /// Matches the exact runtime type, not subclasses, and returns the first such filter, or
    /// null/default when none was added.
    /// </summary>
    public T getFilter<T>() where T : IGeometryObjectFilter
    {
      foreach (var filter in m_filters)
        if(filter.GetType() == typeof(T))
          return (T)filter;
      return default(T);
    }

    public void setConvertFromSymbolToInstanceCoordinates(bool convert) {
      m_convertFromSymbolToInstanceCoordinates = convert;
    }

    public bool getConvertFromSymbolToInstanceCoordinates() {
      return m_convertFromSymbolToInstanceCoordinates;
    }

    public void setCollectSymbolGeometryIfStandalone(bool collect) {
      m_collectSymbolGeometryIfStandalone = collect;
    }

    public bool getCollectSymbolGeometryIfStandalone(){
      return m_collectSymbolGeometryIfStandalone;
    }

    public IList<GeometryObject> collectGeometryObjects(GeometryElement geometryElement)
    {
      if( geometryElement==null ) throw new ArgumentNullException();

      // Candidates come from the concrete collector; filtering happens here for all subclasses
      // alike.
      IList<GeometryObject> allGeos = subCollectGeometryObjects(geometryElement);
      // filter geometry objects
      List<GeometryObject> result = new List<GeometryObject>();
      foreach( GeometryObject geo in allGeos )
      {
        bool passes = true;
        // With no filters registered every candidate is kept.
        foreach( IGeometryObjectFilter filter in m_filters )
        {
          // A filter that throws is treated as failing, so the object is left out of the result.
          try {
            if( !filter.passesFilter(geo) ) { passes = false; break; }
          }
          catch{ passes = false; break; }
        }
        if(passes) result.Add(geo);
      }
      return result;
    }
  }


  public class EdgeCollector : GeometryObjectCollector
  {
    public EdgeCollector(){}

    private IList<GeometryObject> collectEdges(GeometryElement geoElem)
    {
      List<GeometryObject> result = new List<GeometryObject>();
      // Only top-level solids are read here; geometry instances are skipped and handled by the
      // fallback.
      foreach( GeometryObject geo in geoElem.Objects )
      {
        Solid solid = geo as Solid;
        if( solid != null )
        {
          foreach (Edge edge in solid.Edges) result.Add(edge);
        }
      }
      return result;
    }

    protected override IList<GeometryObject> subCollectGeometryObjects(GeometryElement geoElem)
    {
      IList<GeometryObject> result = collectEdges(geoElem);

      // The fallback runs only when the direct pass found no edges, so an element with its own
      // solids never contributes instance edges.
      if( result.Count==0 && getCollectSymbolGeometryIfStandalone() )
      {
        foreach( GeometryObject geo in geoElem.Objects )
        {
          GeometryInstance inst = geo as GeometryInstance;
          if( inst != null )
          {
            GeometryElement geoElement = null;
            if ( getConvertFromSymbolToInstanceCoordinates() )
              geoElement = inst.GetSymbolGeometry( inst.Transform );
            else
              geoElement = inst.GetSymbolGeometry();
            // The edges of every instance are added to the result.
            foreach (GeometryObject edge in collectEdges(geoElement)) result.Add(edge);
          }
        }
      }
      return result;
    }
  }


  public class FaceCollector : GeometryObjectCollector
  {
    public FaceCollector(){}

    private IList<GeometryObject> collectFaces(GeometryElement geoElem)
    {
      List<GeometryObject> result = new List<GeometryObject>();
      foreach( GeometryObject geo in geoElem.Objects )
      {
        Solid solid = geo as Solid;
        if( solid != null )
        {
          foreach (Face face in solid.Faces) result.Add(face);
        }
      }
      return result;
    }

    protected override IList<GeometryObject> subCollectGeometryObjects(GeometryElement geoElem)
    {
      IList<GeometryObject> result = collectFaces(geoElem);

      // Same rule as for edges: instance faces are read only when the element itself has no solid
      // faces.
      if( result.Count==0 && getCollectSymbolGeometryIfStandalone() )
      {
        foreach( GeometryObject geo in geoElem.Objects )
        {
          GeometryInstance inst = geo as GeometryInstance;
          if( inst != null )
          {
            GeometryElement geoElement = null;
            if ( getConvertFromSymbolToInstanceCoordinates() )
              geoElement = inst.GetSymbolGeometry( inst.Transform );
            else
              geoElement = inst.GetSymbolGeometry();
            // As with edges, the faces of every geometry instance are kept.
            foreach (GeometryObject face in collectFaces(geoElement)) result.Add(face);
          }
        }
      }
      return result;
    }
  }


  public class SolidCollector : GeometryObjectCollector
  {
    public SolidCollector() { }

    private IList<GeometryObject> collectSolids(GeometryElement geoElem)
    {
      List<GeometryObject> result = new List<GeometryObject>();
      foreach (GeometryObject geo in geoElem.Objects)
      {
        Solid solid = geo as Solid;
        // Solids whose volume counts as zero under Utils.Math.isZero are dropped, so shells
        // without volume never reach the result or the fallback check.
        if (solid != null && ! BrareRio.Utils.Math.isZero(solid.Volume))
          result.Add(solid);
      }
      return result;
    }

    protected override IList<GeometryObject> subCollectGeometryObjects(GeometryElement geoElem)
    {
      IList<GeometryObject> result = collectSolids(geoElem);

      // Because empty-volume solids were excluded, an element with only such solids still falls
      // through to its instances.
      if( result.Count==0 && getCollectSymbolGeometryIfStandalone() )
      {
        foreach( GeometryObject geo in geoElem.Objects )
        {
          GeometryInstance inst = geo as GeometryInstance;
          if( inst != null )
          {
            GeometryElement geoElement = null;
            if ( getConvertFromSymbolToInstanceCoordinates() )
              geoElement = inst.GetSymbolGeometry( inst.Transform );
            else
              geoElement = inst.GetSymbolGeometry();
            // The solids of every instance are kept.
            foreach (GeometryObject solid in collectSolids(geoElement)) result.Add(solid);
          }
        }
      }
      return result;
    }
  }
}
