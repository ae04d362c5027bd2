/*
 * Small SharpDX Toolkit helpers for drawing: running a callback over an effect's passes, choosing
 * face culling, and setting a BasicEffect's lighting and camera matrices.
 */
using SharpDX;
using SharpDX.Toolkit.Graphics;

using System;

static class EffectHelpers
  {

  public static void ApplyEachPass ( System.Action a, Effect s )
    {
    // Each pass is applied before the caller's action runs, so the drawing uses that pass's state.
    ApplyEachPass ( ep=>
      {
      ep.Apply ();
      a ();
      }, s );
    }
  public static void ApplyEachPass ( Action<EffectPass> a, Effect s )
    {
    AsyncEnumerableExtensions.ForEachPrevious<EffectPass> ( s.CurrentTechnique.Passes, a );
    }

  public static void UseCullFront ( this GraphicsDevice a, bool s )
    {
    // True culls front faces and false culls back faces; UseCullBack is the mirror, so
    // UseCullFront(false) equals UseCullBack(true).
    RasterizerState rs = s
      ? a.RasterizerStates.CullFront
      : a.RasterizerStates.CullBack;
    a.SetRasterizerState ( rs );
    }

  public static void UseCullBack ( this GraphicsDevice a, bool s )
    {
    RasterizerState rs = s
      ? a.RasterizerStates.CullBack
      : a.RasterizerStates.CullFront;
    a.SetRasterizerState ( rs );
    }

  public static void ApplyDefaultLighting ( this BasicEffect a )
    {
    a.EnableDefaultLighting ();
    // Only light 0 stays on, with dim 0.2 grey diffuse and specular, so the light grey ambient
    // colour is far brighter than it.
    a.DirectionalLight0.Enabled = true;
    a.DirectionalLight0.SpecularColor = new Color ( 0.2f, 0.2f, 0.2f ).ToVector3 ();
    a.DirectionalLight0.DiffuseColor = new Color ( 0.2f, 0.2f, 0.2f ).ToVector3 ();
    a.DirectionalLight1.Enabled = false;
    a.DirectionalLight2.Enabled = false;
    a.AmbientLightColor = Color.LightGray.ToVector3 ();
    a.PreferPerPixelLighting = true;
    }

  public static void SetLightDirection ( this BasicEffect a, ICameraView s )
    {
    // The fixed direction (3, -7, -5) has length √83, about 9.11, and is normalized before
    // OrientToView maps it against the camera.
    Vector3 v = Vector3.Normalize ( new Vector3 ( 3, -7, -5 ) );
    a.DirectionalLight0.Direction = VectorExtensions.OrientToView ( v, s );
    }

  public static void ApplyCamera ( this BasicEffect a, ICameraView s )
    {
    a.View = s.View;
    a.Projection = s.Projection;
    }
  }
