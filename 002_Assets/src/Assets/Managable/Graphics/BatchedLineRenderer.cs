using BatchId = System.Int32;
using System;
using UnityEngine;

[AddComponentMenu( "Graphics/Batched Line Renderer" )]
public class BatchedLineRenderer : BatchedLineRendererBase
{
  public class Line : LineBase
  {
    private BatchedLineRenderer m_renderer;
    internal Vector3[] m_points;

    internal Line( BatchedLineRenderer _renderer, Vector3[] _points )
    {
      m_renderer = _renderer;
      m_points = _points;
    }

    public void SetPoint( int _pointIndex, Vector3 _point, Vector3 _halfWidth, Color _colour )
    {
      m_renderer.SetPoint( this, _pointIndex, _point, _halfWidth, _colour );
    }

    public void SetPoint( int _pointIndex, Vector3 _point, float _halfWidth, Color _colour )
    {
      m_renderer.SetPoint( this, _pointIndex, _point, _halfWidth, _colour );
    }

    public void SetAllVertices( Vector3 _point, Color _colour )
    {
      m_renderer.SetAllVertices( this, _point, _colour );
    }

    public void SetLine( Vector3 _start, Vector3 _end, float _halfWidth, Color _colour )
    {
      m_renderer.SetLine( this, _start, _end, _halfWidth, _colour );
    }

    public Vector3 GetPoint( int _pointIndex )
    {
      return m_points[_pointIndex];
    }

    public void Destroy()
    {
      if( m_renderer != null )
      {
        m_renderer.DestroyLine( this );
      }
    }

    public override void OnDestroy()
    {
      m_renderer = null;
      m_points = null;
    }

    public int PointCount
    {
      get
      {
        return m_pointCount;
      }
    }
  }

  public Line CreateLine( Vector3 _initialPoint, Rect _uvRect, Color _initialColour, int _particleCount )
  {
    return CreateLine( _initialPoint, _initialPoint, Vector3.zero, _uvRect, _initialColour, _particleCount );
  }

  public Line CreateLine( Vector3 _initialStart, Vector3 _initialEnd, Vector3 _halfWidth, Rect _uvRect, Color _initialColour, int _pointCount )
  {
    var points = new Vector3[_pointCount];
    var line = new Line( this, points );
    InitialiseLine( line, _initialStart, _initialEnd, _halfWidth, _uvRect, _initialColour, _pointCount, points );
    return line;
  }

  private void SetPoint( Line _line, int _pointIndex, Vector3 _point, Vector3 _halfWidth, Color _colour )
  {
    _line.m_points[_pointIndex] = _point;
    var vertexIndex = _line.m_vertexOffset + _pointIndex * 2;
    m_vertices[vertexIndex] = _point - _halfWidth;
    m_vertices[vertexIndex + 1] = _point + _halfWidth;
    m_colours[vertexIndex] = _colour;
    m_colours[vertexIndex + 1] = _colour;
    m_verticesDirty = true;
  }

  private void SetPoint( Line _line, int _pointIndex, Vector3 _point, float _halfWidth, Color _colour )
  {
    _line.m_points[_pointIndex] = _point;
    var vertexIndex = _line.m_vertexOffset + _pointIndex * 2;

    var minPointIndex = Math.Max( 0, _pointIndex - 1 );
    var maxPointIndex = Math.Min( _line.PointCount - 1, _pointIndex + 1 );
    Vector3 toNextPoint = _line.GetPoint( maxPointIndex ) - _line.GetPoint( minPointIndex );
    Vector3 halfWidth = Vector3.Cross( Vector3.up, toNextPoint ).normalized * _halfWidth;

    m_vertices[vertexIndex] = _point - halfWidth;
    m_vertices[vertexIndex + 1] = _point + halfWidth;
    m_colours[vertexIndex] = _colour;
    m_colours[vertexIndex + 1] = _colour;
    m_verticesDirty = true;
  }

  private void SetAllVertices( Line _line, Vector3 _point, Color _colour )
  {
    var index = _line.m_vertexOffset;
    for( int pointIndex = 0; pointIndex < _line.PointCount; ++pointIndex )
    {
      _line.m_points[pointIndex] = _point;
      m_vertices[index] = _point;
      m_colours[index] = _colour;
      ++index;
      m_vertices[index] = _point;
      m_colours[index] = _colour;
      ++index;
    }
    m_verticesDirty = true;
  }

  private void SetLine( Line _line, Vector3 _start, Vector3 _end, float _halfWidth, Color _colour )
  {
    Vector3 toEnd = _end - _start;
    Vector3 halfWidth = Vector3.Cross( Vector3.up, toEnd ).normalized * _halfWidth;

    int index = _line.m_vertexOffset;
    for( int i = 0; i < _line.PointCount; ++i )
    {
      var lerp = 1.0f - ( float ) i / ( float ) ( _line.PointCount - 1 );
      var point = Vector3.Lerp( _start, _end, lerp );
      _line.m_points[i] = point;
      m_vertices[index] = point - halfWidth;
      m_colours[index] = _colour;
      ++index;
      m_vertices[index] = point + halfWidth;
      m_colours[index] = _colour;
      ++index;
    }
    m_verticesDirty = true;
  }
}
