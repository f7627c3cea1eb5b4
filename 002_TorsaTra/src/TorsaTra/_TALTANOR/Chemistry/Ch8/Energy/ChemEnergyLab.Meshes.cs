/*
 * Builds procedural meshes and one texture at runtime. It makes unit-diameter UV spheres (an
 * inward-facing one is reused as a vertex-colored gradient backdrop), a quad, a closed 24-slice
 * cone, a rounded box, a radial glow texture and an elliptical tube ring. Every builder is static
 * and returns a new Mesh or Texture2D, and only GradientDome calls another builder.
 */
namespace TorsaTra._SSC.Chemistry.Ch8.Energy {
using UnityEngine;using UnityEngine.UI;using TMPro;
/// <summary>Các mesh và texture được dựng bằng code.</summary>
public partial class ChemEnergyLab
    {
        static Mesh BuildSphere(int lon, int lat, bool inside)
        {
            // The grid holds (lat+1)*(lon+1) vertices; the column j=lon repeats j=0 so the seam
            // can carry u=1 while j=0 carries u=0.
            var v=new Vector3[(lat+1)*(lon+1)];var nm=new Vector3[v.Length];var ua=new Vector2[v.Length];
            for(int i=0;i<=lat;i++){float f=(float)i/lat,th=f*Mathf.PI;
                for(int j=0;j<=lon;j++){float g=(float)j/lon,p=g*Mathf.PI*2; Vector3 u=new(Mathf.Sin(th)*Mathf.Cos(p),Mathf.Cos(th),Mathf.Sin(th)*Mathf.Sin(p));
                    // Radius 0.5 gives a unit-diameter sphere, and inside flips normals toward the
                    // center; v runs from 1 at the top pole (f=0) to 0 at the bottom.
                    int idx=i*(lon+1)+j;v[idx]= u*.5f;nm[idx]= inside? -u: u;ua[idx]=new(g,1-f);}}
            var tris=new System.Collections.Generic.List<int>(lat*lon*6);int s=lon+1;
            // Each grid cell becomes two triangles, and the inside branch reverses the winding so
            // the faces show from within.
            for(int i=0;i<lat;i++)for(int j=0;j<lon;j++){ int a=i*s+j;int t1=a+s,t2=a+1,t3=t1+1; if(inside){tris.Add(a);tris.Add(t1);tris.Add(t2);tris.Add(t1);tris.Add(t3);tris.Add(t2);}else{tris.Add(a);tris.Add(t2);tris.Add(t1);tris.Add(t1);tris.Add(t2);tris.Add(t3);} }
            var m=new Mesh{name=inside?"IsoDome":"IsoSphere",vertices=v,normals=nm,uv=ua};m.SetTriangles(tris,0);m.RecalculateTangents();m.RecalculateBounds();return m;
        }
        static Mesh GradientDome(Color top,Color bottom)
        { var m=BuildSphere(96,64,true); var v=m.vertices;var c=new Color[v.Length];
            // Maps y in [-0.5,0.5] to t in [0.075,0.925], then eases it with 6t^5-15t^4+10t^3; at
            // the equator y=0 gives t=0.5, which is exactly mid.
            for(int i=0;i<v.Length;i++){ float t=Mathf.Clamp01(v[i].y*0.85f+0.5f);t=t*t*t*(t*(t*6-15)+10); var mid=Color.Lerp(bottom,top,.55f)*1.08f;
                // Blends bottom to mid on the lower half and mid to top on the upper half. Alpha
                // is reset to 1 because the 1.08 scaling of mid also scales alpha.
                c[i]= t<.5f? Color.Lerp(bottom,mid,t*2) : Color.Lerp(mid,top,(t-.5f)*2); c[i].a=1; }
            m.colors=c;m.name="IsoGradientDome";return m; }
        static Mesh BuildQuad()
        {
            // Unit quad in the XY plane centered on the origin, made of two triangles sharing the
            // 0–2 diagonal.
            var m=new Mesh{name="IsoQuad"}; m.vertices=new[]{new Vector3(-.5f,-.5f),new Vector3(-.5f,.5f),new Vector3(.5f,.5f),new Vector3(.5f,-.5f)};
            m.uv=new[]{new Vector2(0,0),new Vector2(0,1),new Vector2(1,1),new Vector2(1,0)};m.triangles=new[]{0,1,2,0,2,3};m.RecalculateNormals();m.RecalculateBounds();return m;
        }
        static Mesh BuildCone(){
            var verts=new System.Collections.Generic.List<Vector3>();var tris=new System.Collections.Generic.List<int>();
            // Each of the 24 slices adds a side triangle to the apex at y=1 and a base triangle to
            // the origin. None of the vertices are shared, so RecalculateNormals gives flat
            // facets.
            for(int i=0;i<24;i++){float f=i/24f*Mathf.PI*2,g=(i+1)/24f*Mathf.PI*2;
                Vector3 a=new(Mathf.Cos(f)*.5f,0,Mathf.Sin(f)*.5f),b=new(Mathf.Cos(g)*.5f,0,Mathf.Sin(g)*.5f),c=new(0,1,0);
                int i0=verts.Count;verts.Add(a);verts.Add(c);verts.Add(b); tris.Add(i0);tris.Add(i0+1);tris.Add(i0+2);
                i0=verts.Count;verts.Add(a);verts.Add(b);verts.Add(Vector3.zero); tris.Add(i0);tris.Add(i0+1);tris.Add(i0+2);}
            var m=new Mesh{name="IsoCone"};m.SetVertices(verts);m.SetTriangles(tris,0);m.RecalculateNormals();m.RecalculateBounds();return m; }

        /// <summary>Hộp kính bo tròn các cạnh với bán kính r.</summary>
        static Mesh RoundBox(float w,float h,float d,float r)
        { var v=new System.Collections.Generic.List<Vector3>();var n=new System.Collections.Generic.List<Vector3>();var t=new System.Collections.Generic.List<int>();
          // ih is the inner box half-size; clamping a surface point into it and pushing out by r
          // along the difference rounds the edges and corners.
          Vector3 ih=new(w*.5f-r,h*.5f-r,d*.5f-r);
          var axes=new[]{Vector3.right,Vector3.left,Vector3.up,Vector3.down,Vector3.forward,Vector3.back}; int seg=24;
          foreach(var a in axes){ var u=new Vector3(a.y,a.z,a.x);var v2=Vector3.Cross(a,u); int bo=v.Count;
             // Walks a (seg+1)² grid over one face of a cube with side 2. For example, i=0 and
             // j=seg give a-u+v2.
             for(int i=0;i<=seg;i++)for(int j=0;j<=seg;j++){ Vector3 p=a+u*((float)i/seg*2-1)+v2*((float)j/seg*2-1);
                 Vector3 ou=new(p.x*w*.5f,p.y*h*.5f,p.z*d*.5f); Vector3 cl=new(Mathf.Clamp(ou.x,-ih.x,ih.x),Mathf.Clamp(ou.y,-ih.y,ih.y),Mathf.Clamp(ou.z,-ih.z,ih.z));
                 // The direction is zero only when r is 0, so then the face axis is used and the
                 // box stays sharp.
                 Vector3 nn=ou-cl; var dir=nn.sqrMagnitude>1e-8f? nn.normalized: a; v.Add(cl+dir*r); n.Add(dir);}
             for(int i=0;i<seg;i++)for(int j=0;j<seg;j++){int q=bo+i*(seg+1)+j;t.Add(q);t.Add(q+seg+1);t.Add(q+1);t.Add(q+1);t.Add(q+seg+1);t.Add(q+seg+2);}}
          var m=new Mesh{name="IsoGlassBox",indexFormat=UnityEngine.Rendering.IndexFormat.UInt32};m.SetVertices(v);m.SetNormals(n);m.SetTriangles(t,0);m.RecalculateBounds();return m; }

        /// <summary>Texture radial trắng, độ trong suốt mờ dần từ tâm ra rìa (glow).</summary>
        static Texture2D BuildGlowTexture(int size){var t=new Texture2D(size,size,TextureFormat.RGBA32,false){wrapMode=TextureWrapMode.Clamp,filterMode=FilterMode.Bilinear,name="IsoGlow"};
            var px=new Color[size*size];float c=(size-1)/2f;
            // alpha=(1-d/c)^2.2 with d clamped to c, so the center is 1, the rim and corners are
            // 0, and halfway is about 0.22.
            for(int y=0;y<size;y++)for(int x=0;x<size;x++){float ratio=Mathf.Clamp01(Mathf.Sqrt((x-c)*(x-c)+(y-c)*(y-c))/c);ratio=Mathf.Pow(1-ratio,2.2f);px[y*size+x]=new Color(1,1,1,ratio);}
            t.SetPixels(px);t.Apply(false,false);return t;}

        static Mesh TubeMesh(float rx,float rz,float thick,int seg,int sides)
        {
            var verts=new Vector3[(seg+1)*sides];var nrm=new Vector3[verts.Length];
            for(int i=0;i<=seg;i++)
            {float a=(float)i/seg*Mathf.PI*2;Vector3 center=new Vector3(rx*Mathf.Cos(a),0,rz*Mathf.Sin(a));
                // Crossing the ellipse tangent with up gives the in-plane sideways axis; each tube
                // cross-section lies in the plane of up and that axis.
                Vector3 tan=new Vector3(-rx*Mathf.Sin(a),0,rz*Mathf.Cos(a));tan=Vector3.Cross(tan.normalized,Vector3.up);Vector3 sd=tan.normalized;
                for(int j=0;j<sides;j++){float b=(float)j/sides*Mathf.PI*2;Vector3 u=Vector3.up*Mathf.Cos(b)+sd*Mathf.Sin(b);verts[i*sides+j]=center+u*thick;nrm[i*sides+j]=u;}}
            var tris=new System.Collections.Generic.List<int>(seg*sides*6);
            for(int i=0;i<seg;i++)
                for(int j=0;j<sides;j++)
                {int a=i*sides+j,b=i*sides+(j+1)%sides,c=a+sides,d=b+sides;
                    tris.Add(a);tris.Add(b);tris.Add(c);tris.Add(b);tris.Add(d);tris.Add(c);}
            var m=new Mesh{name="IsoRing",vertices=verts,normals=nrm};m.SetTriangles(tris,0);m.RecalculateBounds();return m;
        }
    }
}
