/*
 * Builds and runs two bench simulations: an electrolytic cell whose charged particles drift to the
 * electrodes and trigger discharge and bubbles, and a conductivity rig that lights a bulb through
 * a chosen sample. Cell helpers add, recycle and remove particles in an ECell's list, while
 * StepCell advances everything by the speed factor: electron-hop and label animations, current
 * dots on the wire, particle motion with field drift and collision limits, and pooled bubbles.
 * CellEvent and Bubble only queue visuals, and StepCell animates and retires them. For the
 * conductivity side, CdSelect rebuilds the sample and question. A guess from CdPickOpt must exist
 * before CdToggleTest will switch the test on.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using Image = UnityEngine.UI.Image;
using RawImage = UnityEngine.UI.RawImage;

namespace TorsaTra._SSC.Chemistry.Ch8.Electrolysis
{
    /// <summary>
    /// Electrolysis & Conductivity, one book interface with two sections.
    /// A. Electrolytic cell: cation goes to cathode / anion to anode, oxidation and
    /// reduction tagged at the electrodes, gas bubbles rising from them.
    /// B. Conductivity: a bulb in series with two probes shows whether a sample
    /// conducts. Both simulations have a speed control.
    /// </summary>
    public partial class ElectroLab : MonoBehaviour
    {
        // ===================== cell pieces =====================
        EIon AddIon(ECell c, string k, Vector3? at=null)
        {
            // The particle starts with born at zero, so StepCell grows its scale in from nothing.
            // Without a given position it goes to a random spot from RPos.
            var e=MakeIon(c.ions,k,3.2f); e.t.localPosition=at ?? RPos(c); e.born=0; c.list.Add(e); return e;
        }
        EIon AddWater(ECell c)
        {
            // Kind "W" with zero charge only wanders. Setting mol makes StepCell spin it instead
            // of scaling it, so it keeps the fixed 0.30 scale.
            var m=MkMol(c.ions,"H2O"); m.g.localScale=Vector3.one*0.30f; m.g.localPosition=RPos(c);
            var e=new EIon{t=m.g,k="W",q=0,r=0.15f,mol=m}; c.list.Add(e); return e;
        }
        /// <summary>a neutral molecule drawn as a small cluster of atoms with a label;
        /// it carries no charge.</summary>
        EIon AddBlob(Transform parent,string text,Color col,int n,float labelSize)
        {
            var go=Node("Molecule",parent); var mat=Lit("blob_"+Key(col),col,0.55f,0,col*0.08f);
            // Atoms are spread by angles i*2.4 and i*1.7 radians, so n atoms form an uneven
            // cluster within about 0.10 of the centre.
            for(int i=0;i<n;i++){ var a=Ball(go.transform,"Atom",0.09f,()=>mat); var mf=a.GetComponent<MeshFilter>(); if(mf) mf.sharedMesh=AtomMesh;
                a.transform.localPosition=new Vector3(Mathf.Cos(i*2.4f)*0.10f,Mathf.Sin(i*1.7f)*0.08f,Mathf.Sin(i*2.4f)*0.10f); }
            var l=Label(go.transform,text,Hex("ced4da",1),labelSize,"Molecule Label");
            l.transform.localPosition=new Vector3(0,0.27f,0);
            return new EIon{t=go.transform,k="M",q=0,r=0.15f};
        }
        /// <summary>
        /// Reuses the particle instead of destroying it: it moves to a new random spot, stops, and
        /// regrows from zero scale.
        /// </summary>
        void Recycle(ECell c,EIon m){ m.t.localPosition=RPos(c); m.v=Vector3.zero; m.born=0; }
        /// <summary>
        /// Removal comes before destruction; because the discharge callback may call this during
        /// StepCell, that loop re-checks its index.
        /// </summary>
        void RemoveIon(ECell c,EIon m){ c.list.Remove(m); if(m.t) Zap(m.t.gameObject); }
        static int CountIons(ECell c,string k){ int n=0; foreach(var m in c.list) if(m.k==k) n++; return n; }
        void ClearCell(ECell c)
        {
            // Bubbles are pooled, so they are only switched off, while animations are destroyed.
            // Setting last to -9 lets the next CellEvent on either side fire at once when the
            // clock is at zero or more.
            if(c==null) return; ClearChildren(c.ions); c.list.Clear();
            foreach(var b in c.bubs){ b.on=false; if(b.m) b.m.gameObject.SetActive(false); }
            foreach(var a in c.anims){ if(a.e) Zap(a.e.gameObject); if(a.l) Zap(a.l.gameObject); } c.anims.Clear(); c.last[0]=c.last[1]=-9f;
        }
        void CellEvent(ECell c,int side,Vector3 pos,string txt)
        {   // at most once per side per interval (0.9s when slowed, 1.6s otherwise)
            // The interval is measured on the cell clock, which already includes the speed factor.
            // At speed 0.3 the 0.9 s gap is 3 real seconds; at speed 1 it is 1.6 s.
            if(c.clk-c.last[side]<(c.spd<1f?0.9f:1.6f)) return; c.last[side]=c.clk;
            // Side 0 is the anode and side 1 the cathode. ox sits 0.17 from the electrode, toward
            // the centre, at the particle's height.
            float x=side==0?c.AX:c.CX, ox=x+(x<0?0.17f:-0.17f);
            var anode=new Vector3(c.AX,c.ET,0f); var cath=new Vector3(c.CX,c.ET,0f);
            var dot=Glowing(c.g,"Hop Electron",0.07f,Hex("ffe066",1),1.6f);
            var a=new EAnim{e=dot};
            // At the anode the electron runs from the particle past the electrode face up to its
            // top. At the cathode it runs the other way, from the top down to the particle.
            if(side==0){a.a=pos;a.b=new Vector3(ox,pos.y,pos.z);a.c=anode;} else {a.a=cath;a.b=new Vector3(ox,pos.y,pos.z);a.c=pos;}
            dot.transform.localPosition=a.a; c.anims.Add(a);
            // The half-reaction tag sits 0.95 toward the centre and 0.35 above the particle, pink
            // for the anode and blue for the cathode.
            var tag=Tag3D(c.g,txt,side==0?Hex("ffc9c9",1):Hex("a5d8ff",1),3.6f,new Vector3(x+(x<0?0.95f:-0.95f),pos.y+0.35f,0.55f)); tag.fontStyle=FontStyles.Bold;
            c.anims.Add(new EAnim{l=tag,y0=tag.transform.localPosition.y});
        }
        void Bubble(ECell c,int side,Color col,float size,Action<Vector3> cb)
        {
            // Takes the first idle bubble from the pool; when none is free, no bubble is made, so
            // the pool size caps how many are visible.
            EBub b=null; foreach(var x in c.bubs) if(!x.on){b=x;break;}
            if(b==null||!b.m) return; float x0=side==0?c.AX:c.CX;
            b.on=true; b.side=side; b.cb=cb; b.v=Rnd(0.7f,1.1f);
            // Starts 0.21 inward from the electrode with small jitter, at a random height in the
            // lower 90% of the electrode's span above eY0.
            b.m.transform.localPosition=new Vector3(x0+(x0<0?1:-1)*0.21f+Rnd(-0.05f,0.05f),c.eY0+Random.value*c.eH*0.9f,Rnd(-0.08f,0.08f));
            // The game object's scale is twice size.
            b.m.transform.localScale=Vector3.one*(size*2f); Tint(b.m,Fade(col,0.75f),col*0.25f); b.m.gameObject.SetActive(true);
        }

        // ===================== per-frame =====================
        void StepCell(ECell c,float dt)
        {
            // Scaling dt once here makes every motion and the clock follow the speed choice. D
            // flips the wire dots' direction when rev is set.
            if(c==null||!c.g) return; dt*=c.spd; c.clk+=dt; float D=c.rev?-1f:1f;
            // Runs backward so RemoveAt keeps indices valid. Electron dots finish in about 0.91 s,
            // taking the a→b leg in the first half and b→c in the second. Labels rise 0.4 over
            // about 1.8 s, staying opaque until u is 0.7, then fading linearly to zero.
            for(int i=c.anims.Count-1;i>=0;i--){ var a=c.anims[i];
                if(a.e){ a.u+=dt*1.1f; float u=Mathf.Min(1f,a.u); a.e.transform.localPosition=u<0.5f?Vector3.Lerp(a.a,a.b,u*2):Vector3.Lerp(a.b,a.c,(u-0.5f)*2); if(a.u>=1){Zap(a.e.gameObject);c.anims.RemoveAt(i);} }
                else if(a.l){ a.u+=dt*0.55f; var p=a.l.transform.localPosition; p.y=a.y0+a.u*0.4f; a.l.transform.localPosition=p; a.l.alpha=a.u<0.7f?1:Mathf.Max(0,1-(a.u-0.7f)/0.3f); if(a.u>=1){Zap(a.l.gameObject);c.anims.RemoveAt(i);} }
                else c.anims.RemoveAt(i); }
            // Below a current of 0.02 the wire dots and electron label are hidden.
            bool cur=c.I>0.02f;
            for(int i=0;i<c.dots.Count;i++){ c.dotS[i]+=dt*1.7f*c.I*D; c.dots[i].transform.localPosition=Along(c.wire,c.dotS[i],out _); c.dots[i].gameObject.SetActive(cur); }
            if(c.eLab){ c.eLab.gameObject.SetActive(cur); c.eLab.transform.localPosition=new Vector3(-c.ex-0.32f,(c.ET+c.BY)*0.5f,0); }
            float vAX=c.AX, vCX=c.CX, lim=c.R*0.82f;
            for(int i=c.list.Count-1;i>=0;i--){ if(i>=c.list.Count) continue; var m=c.list[i]; if(m.t==null) continue;   // the list can shrink mid-loop - re-check
                // born reaches 1 in about a third of a second. Molecules are skipped because they
                // keep their fixed scale.
                if(m.born<1){m.born=Mathf.Min(1,m.born+dt*3.0f);          // step-by-step entry: nothing pops in
                    if(m.mol==null) m.t.localScale=Vector3.one*Smooth(m.born);}
                Vector3 v=m.v; v+=new Vector3(Rnd(-1,1),Rnd(-1,1),Rnd(-1,1))*(dt*1.2f);
                // Only the sign of the offset is used, so the pull is the same at any distance and
                // scales with pull and current. Cations head for CX and anions for AX.
                if(c.on && m.q!=0){float tgX=m.q>0?vCX:vAX; v.x+=Mathf.Sign(tgX-m.t.localPosition.x)*dt*c.pull*c.I;}   // only charge carriers feel the field
                // Damping removes 1.6·dt of the velocity each step before the speed cap: 0.6 for a
                // drifting charge, otherwise 0.3.
                v*=(1f-dt*1.6f); float vm=(c.on && m.q!=0)?0.6f:0.3f; if(v.magnitude>vm) v=v.normalized*vm;   // and they drift a little faster
                Vector3 p=m.t.localPosition+v*dt;
                // stay in the wide container - and out of the solid electrodes
                float rr=Mathf.Sqrt(p.x*p.x+(p.z/0.6f)*(p.z/0.6f));
                if(rr>lim){ float k=lim/rr; p.x*=k; p.z*=k; v.x*=-0.5f; v.z*=-0.5f; }
                // The floor is fixed at 0.30, and the ceiling keeps 0.18 below the liquid or the
                // per-x limit.
                float yt=(c.yTop!=null?c.yTop(p.x):c.liqTop)-0.18f;   // roomier above a tall electrode
                if(p.y<0.30f){p.y=0.30f;v.y=Mathf.Abs(v.y);}
                if(p.y>yt){p.y=yt;v.y=-Mathf.Abs(v.y);}
                // The band covers the electrode's height, plus 0.05 below and 0.1 above.
                bool inBand=p.y>c.eY0-0.05f && p.y<c.eY0+c.eH+0.1f;
                // Electrodes stand at ±ex. A charged particle drifting under the field skips the
                // one matching its target, so it can reach it. Any other electrode pushes it out
                // to 0.27 away and reverses its x speed at 0.3.
                foreach(float ex in new[]{-c.ex,c.ex}){ if(c.on && m.q!=0 && Mathf.Approximately(ex,m.q>0?vCX:vAX)) continue;   // may enter its own electrode
                    if(inBand && Mathf.Abs(p.x-ex)<0.27f){p.x=ex+(p.x<ex?-0.27f:0.27f);v.x*=-0.3f;} }
                m.v=v; m.t.localPosition=p;
                if(m.mol!=null) m.t.Rotate(0,dt*40,0,Space.World);
                // Within 0.34 of its target electrode and inside the band, a particle is handed to
                // dis, with side 1 for cations and 0 for anions. The callback may remove it, which
                // is why the loop re-checks.
                if(c.on && m.q!=0 && c.dis!=null && c.I>0){ float tx=m.q>0?vCX:vAX;
                    if(Mathf.Abs(p.x-tx)<0.34f && inBand) c.dis(m.q>0?1:0,m); }
            }
            foreach(var b in c.bubs){ if(!b.on||!b.m) continue;
                // Each bubble rises at its own speed of 0.7–1.1 with a tiny sideways wobble.
                var p=b.m.transform.localPosition; p.y+=b.v*dt; p.x+=Mathf.Sin(c.clk*6+b.v*10)*0.002f; b.m.transform.localPosition=p;
                float ceil=c.bubTop!=null?c.bubTop(b.side):c.liqTop;      // each side may have its own ceiling
                // At the ceiling the bubble goes back to the pool, and its callback gets the final
                // position.
                if(p.y>=ceil){b.on=false;b.m.gameObject.SetActive(false);b.cb?.Invoke(p);} }
        }

        // ---- the speed control shared by both simulations ----
        void SpeedChoices(Transform root,Action<float> set,out List<Pill> pills)
        {
            // Index 0, 1 or 2 maps to factors 0.3, 1 and 2.5. The lambda reads ps later, after
            // Choices has assigned it.
            float[] sp={0.3f,1f,2.5f}; List<Pill> ps=null; RectTransform rr;
            ps=Choices(root,"গতি",new[]{"ধীরগতি","স্বাভাবিক","দ্রুত"},17,k=>{MarkChoice(ps,k);set(sp[k]);},out rr);
            // Only the highlight is set to normal here; set is not called, so the caller's
            // starting speed should be 1.
            MarkChoice(ps,1); pills=ps;
        }

        // ---- the shared memo strip ----
        void Memo(Transform pane)
        {
            var mb=Block(pane,"Memo","মনে রাখুন");
            InfoText(mb,
                "অ্যানোডে <b>জারণ</b> (ইলেকট্রন ছাড়ে), ক্যাথোডে <b>বিজারণ</b> (ইলেকট্রন নেয়)। অ্যানায়ন যায় <b>অ্যানোডে</b>, ক্যাটায়ন যায় <b>ক্যাথোডে</b>।\n<color=#AEB4D4>ধীরগতিতে দণ্ডের গায়ে হলুদ ইলেকট্রনের আসা-যাওয়া আর অর্ধ-বিক্রিয়া লেখা দেখুন।</color>",16f,CInk,"Body");
        }

        void ClearCdRefs()
        {
            // Only drops references and lists held for section B; it destroys no objects.
            _cdParts.Clear(); _cdEDots.Clear(); _cdLat.Clear(); _cdLatT.Clear(); _cdRows.Clear(); _cdPick.Clear(); _cdDone.Clear();
            _cdSubPills=null; _cdGvModes=null; _cdAsk=_cdGvAsk=null; _cdTest=_cdZoomBtn=null; _cdFlame=null;
        }

        /// <summary>Section B — bench, battery, bulb and two probes.</summary>
        void BuildCdStage()
        {
            // CdToggleZoom later swaps this offset with CdZoomOff.
            _cdRoot=Node("Conductivity Model",_view).transform; _cdRoot.localPosition=CdOff;
            var S=_cdRoot;
            // bench
            Box(S,"Bench",Bench,new Vector3(-0.5f,-0.12f,0),new Vector3(8.4f,0.22f,3.2f));
            ShadowBlob(S,new Vector3(-0.5f,-0.24f,0),9.2f,4f);
            // -- the battery: case, band and cap, its +/− marks, and the leads
            //    to the probes and the bulb socket
            var azero=Node("Battery",S).transform;
            // The battery lies on its side, rotated 90° about z, with + at the cap end on the
            // right.
            azero.localPosition=new Vector3(-2.60f,4.20f,0f);
            Cyl(azero,"Cell Body",Lit("dcell_sleeve2",Hex("eef1f4",1),0.35f,0.05f,Color.black),Vector3.zero,new Vector3(0.62f,1.1f,0.62f),Quaternion.Euler(0,0,90));
            Cyl(azero,"Cell Band",Lit("battery_band",Hex("e8b923",1),0.7f,0.6f,Color.black),new Vector3(-0.15f,0,0),new Vector3(0.63f,0.35f,0.63f),Quaternion.Euler(0,0,90));
            Cyl(azero,"Cell Cap",Lit("copper",Hex("d9773a",1),0.72f,0.85f,Color.black),new Vector3(0.6f,0,0),new Vector3(0.22f,0.1f,0.22f),Quaternion.Euler(0,0,90));
            Tag3D(S,"+",Hex("ff6b6b",1),7f,new Vector3(-2.05f,4.80f,0)).fontStyle=FontStyles.Bold;
            Tag3D(S,"−",Hex("4dabf7",1),7f,new Vector3(-3.15f,4.80f,0)).fontStyle=FontStyles.Bold;
            // The wiring forms one loop: + to the left probe top at y 3.3, the left probe through
            // the sample to the right probe, the right probe to the bulb socket, and the socket
            // back to −.
            Cable(S,WireRed,0.055f,new[]{new Vector3(-2.0f,4.2f,0f),new Vector3(-1.2f,4.4f,0.1f),new Vector3(-0.62f,3.95f,0.05f),new Vector3(-0.55f,3.3f,0)});
            Cable(S,WireBlack,0.055f,new[]{new Vector3(-3.2f,4.2f,0f),new Vector3(-3.5f,4.75f,0.1f),new Vector3(-2.4f,5.30f,0.12f),new Vector3(0.10f,5.18f,0.06f),new Vector3(1.25f,5.0f,0)});
            Cable(S,WireBlack,0.055f,new[]{new Vector3(1.95f,5.0f,0f),new Vector3(2.55f,4.85f,0.1f),new Vector3(2.45f,3.90f,0.12f),new Vector3(1.2f,3.55f,0.06f),new Vector3(0.55f,3.3f,0)});
            // bulb socket and base
            Cyl(S,"Socket",Steel,new Vector3(1.42f,5.0f,0),new Vector3(0.48f,0.3f,0.48f),Quaternion.Euler(0,0,90));
            Cyl(S,"Bulb Base",Lit("brass",Hex("c9a227",1),0.8f,0.9f,Color.black),new Vector3(1.60f,5.0f,0),new Vector3(0.34f,0.18f,0.34f),Quaternion.Euler(0,0,90));
            // bulb — glass globe, filament and glow
            _cdBulb=Ball(S,"Bulb",0.42f,()=>Glass("bulb_glass",Hex("fff3bf",0.35f),0.95f,Color.black));
            _cdBulb.transform.localPosition=CdBulb;
            var fil=Ring(S,"Filament",0.12f,0.02f,Hex("ffa94d",1)); fil.transform.localPosition=CdBulb; fil.transform.localRotation=Quaternion.Euler(0,90,0);
            _cdFil=fil.GetComponent<MeshRenderer>();
            _cdGlow=Glow(S,Hex("ffd43b",1),3.4f,"Bulb Glow"); _cdGlow.localPosition=CdBulb;
            // a point light that follows the bulb's brightness
            AddFxLight(S,CdBulb+new Vector3(0,0,-0.30f),7f,()=>3.2f*_cdLc*CdFlicker(),()=>Hex("ffd98a",1));
            // contact points
            for(int i=0;i<2;i++){ var c=Cyl(S,"Probe",i==0?WireRed:WireBlack,Vector3.zero,new Vector3(0.10f,1,0.10f),Quaternion.identity); _cdProbe[i]=c.transform;
                var t=Cyl(S,"Probe Tip",Lit("clip_steel",Hex("ced4da",1),0.85f,0.9f,Color.black),Vector3.zero,new Vector3(0.12f,0.14f,0.12f),Quaternion.identity); _cdTip[i]=t.transform; }
            Tag3D(S,"+ দণ্ড",Hex("ff8787",1),3.6f,new Vector3(-1.3f,2.9f,0)); Tag3D(S,"− দণ্ড",Hex("74c0fc",1),3.6f,new Vector3(1.3f,2.9f,0));
            _cdSample=Node("Sample",S).transform;
        }
        float CdFlicker()
        {   // a dimly lit bulb flickers
            // Flicker only applies when 0 < L < 0.5. The product of two sines keeps the factor
            // between 0.6 and 1.0.
            var s=CdSubs[_cdCur]; if(s.L<=0||s.L>=0.5f) return 1f;
            return 0.80f+0.20f*Mathf.Sin(_clock*23f)*Mathf.Sin(_clock*7f);
        }
        void CdSetProbe(float y)
        {
            _cdY=y;
            // Probe tops stay at 3.3, where the leads end. For y = 2.42, the length is 0.88 and
            // the centre is at 2.86; the length never drops below 0.05.
            for(int i=0;i<2;i++){ float x=i==0?-0.55f:0.55f; float len=Mathf.Max(0.05f,3.3f-y);
                if(_cdProbe[i]){ _cdProbe[i].localScale=new Vector3(0.10f,len,0.10f); _cdProbe[i].localPosition=new Vector3(x,y+len*0.5f,0); }
                if(_cdTip[i]) _cdTip[i].localPosition=new Vector3(x,y+0.05f,0); }
        }
        void CdBuildSample()
        {
            // The old sample and every list pointing into it are cleared before rebuilding.
            ClearChildren(_cdSample); _cdParts.Clear(); _cdEDots.Clear(); _cdLat.Clear(); _cdLatT.Clear(); _cdFlame=null;
            var s=CdSubs[_cdCur]; var S=_cdSample;
            if(s.ty=="bar"){
                bool cu=s.k=="cu";
                // The cu flag picks a copper or graphite look for the rod.
                Cyl(S,"Rod",Lit(cu?"copper":"graphite_rod",s.col,cu?0.72f:0.3f,cu?0.85f:0.2f,Color.black),new Vector3(0,1.2f,0),new Vector3(0.24f,2.2f,0.24f),Quaternion.Euler(0,0,90));
                // Twelve electron dots are created here; nothing in this method places them.
                for(int i=0;i<12;i++) _cdEDots.Add(Glowing(S,"Electron",0.045f,Hex("ffd43b",1),1.5f));
                foreach(float x in new[]{-0.9f,0.9f}) Box(S,"Stand",Lit("stand_grey",Hex("868e96",1),0.5f,0.5f,Color.black),new Vector3(x,0.55f,0),new Vector3(0.12f,1.1f,0.4f));
                ShadowBlob(S,new Vector3(0,0.01f,0),2.8f,0.9f);   // the rod's shadow on the floor
                // _cdYb is the sample's contact height, and the probes end 1.1 above it.
                _cdYb=1.32f;
            } else if(s.ty=="lat"){
                for(int x=0;x<5;x++) for(int y=0;y<3;y++) for(int z=0;z<2;z++){
                    // With 5×3×2 = 30 sites, the parity of x+y+z makes every neighbour the other
                    // ion. _cdLat and _cdLatT share indices.
                    bool na=(x+y+z)%2==0;
                    var o=Glowing(S,na?"Na+":"Cl-",na?0.13f:0.17f,na?Hex("b197fc",1):Hex("69db7c",1),0.35f);
                    var p=new Vector3(-0.8f+x*0.4f,0.55f+y*0.38f,-0.2f+z*0.4f); o.transform.localPosition=p; _cdLat.Add(p); _cdLatT.Add(o.transform);
                }
                Box(S,"Crystal",Glass("salt_crystal",Hex("f8f9fa",0.14f),0.9f,Color.black),new Vector3(0,0.93f,0),new Vector3(2.1f,1.20f,0.9f));
                Tag3D(S,"Na<sup>+</sup>",Hex("b197fc",1),3f,new Vector3(-1.4f,1.75f,0)); Tag3D(S,"Cl<sup>−</sup>",Hex("69db7c",1),3f,new Vector3(1.4f,1.75f,0));
                ShadowBlob(S,new Vector3(0,0.01f,0),2.6f,1.3f);
                _cdYb=1.45f;
            } else if(s.ty=="cru"){   // molten salt glowing in a crucible over a flame
                Solid(S,"Crucible",CrucibleMesh,Porcelain,Vector3.zero,new Vector3(1,0.9f,1),Quaternion.identity,false);
                Solid(S,"Molten Salt",CylMesh,Glass("molten_salt",Hex("ff922b",0.62f),0.92f,Hex("ff6b00",1)*0.9f),new Vector3(0,0.78f,0),new Vector3(2.15f,1.36f,2.15f),Quaternion.identity,false);
                var ml=Glow(S,Hex("ff922b",0.7f),3f,"Melt Glow"); ml.localPosition=new Vector3(0,0.9f,0.4f);
                _cdFlame=MakeFlame(S,"Flame",new Vector3(0,-0.05f,0),1.3f); _cdFlame.target=1f;
                ShadowBlob(S,new Vector3(0,0.012f,0),3.2f,2.6f);
                // Fills a box x ±0.9, y 0.3–1.2, z ±0.5. nums needs at least as many entries as
                // ions.
                if(s.ions!=null) for(int t=0;t<s.ions.Length;t++) for(int n=0;n<s.nums[t];n++){ var e=MakeIon(S,s.ions[t],2.6f); e.t.localPosition=new Vector3(Rnd(-0.9f,0.9f),Rnd(0.3f,1.2f),Rnd(-0.5f,0.5f)); _cdParts.Add(e); }
                // Adds s.mn neutral clusters of 5 atoms each, labelled s.mt and coloured s.mc.
                for(int n=0;n<s.mn;n++){ var m=AddBlob(S,s.mt,s.mc,5,2.2f); m.t.localPosition=new Vector3(Rnd(-0.9f,0.9f),Rnd(0.3f,1.2f),Rnd(-0.5f,0.5f)); _cdParts.Add(m); }
                for(int n=0;n<s.w;n++){ var m=MkMol(S,"H2O"); m.g.localScale=Vector3.one*0.30f; m.g.localPosition=new Vector3(Rnd(-0.9f,0.9f),Rnd(0.3f,1.2f),Rnd(-0.5f,0.5f)); _cdParts.Add(new EIon{t=m.g,mol=m,k="W"}); }
                _cdYb=0.45f;
            } else {
                // A sample of any other type is shown as a beaker of s.liq, filled the same way as
                // the crucible.
                MakeBeaker(S,"Beaker",0.78f,0.56f,s.liq).g.localPosition=Vector3.zero;
                ShadowBlob(S,new Vector3(0,0.012f,0),3.2f,2.6f);
                if(s.ions!=null) for(int t=0;t<s.ions.Length;t++) for(int n=0;n<s.nums[t];n++){ var e=MakeIon(S,s.ions[t],2.6f); e.t.localPosition=new Vector3(Rnd(-0.9f,0.9f),Rnd(0.3f,1.2f),Rnd(-0.5f,0.5f)); _cdParts.Add(e); }
                for(int n=0;n<s.mn;n++){ var m=AddBlob(S,s.mt,s.mc,5,2.2f); m.t.localPosition=new Vector3(Rnd(-0.9f,0.9f),Rnd(0.3f,1.2f),Rnd(-0.5f,0.5f)); _cdParts.Add(m); }
                for(int n=0;n<s.w;n++){ var m=MkMol(S,"H2O"); m.g.localScale=Vector3.one*0.30f; m.g.localPosition=new Vector3(Rnd(-0.9f,0.9f),Rnd(0.3f,1.2f),Rnd(-0.5f,0.5f)); _cdParts.Add(new EIon{t=m.g,mol=m,k="W"}); }
                _cdYb=0.45f;
            }
            Realize(_cdSample);
            // Probes are lowered to 1.1 above the sample's contact height.
            CdSetProbe(_cdYb+1.1f);
        }
        /// <summary>
        /// Maps bulb level L to an answer index: above 0.6 gives 0, 0.1–0.6 gives 1, otherwise 2.
        /// For example, L = 0.3 gives 1.
        /// </summary>
        int CdRight(CdSub s){ return s.L>0.6f?0:s.L>0.1f?1:2; }
        /// <summary>the guess asked before the test: how bright will the bulb be?
        /// Once a guess is made the options lock; after the test the right answer
        /// is shown beside the pick.</summary>
        void CdAskUI()
        {
            // pick is -1 when nothing has been guessed; done means this sample has been tested.
            var s=CdSubs[_cdCur]; int p; int pick=_cdPick.TryGetValue(s.k,out p)?p:-1; bool done=_cdDone.Contains(s.k);
            // The right answer and the pick are marked only after the test.
            ShowAsk(_cdAsk,"আগে অনুমান করুন","<b>"+s.n+"</b>: দুই দণ্ড ছোঁয়ালে বাতি কেমন জ্বলবে?",CdOpts,done?CdRight(s):-1,done?pick:-1);
            // Before the test, an existing guess is highlighted and every option is disabled, so
            // the guess cannot change.
            if(!done && pick>=0 && _cdAsk!=null) for(int i=0;i<_cdAsk.opts.Count;i++){ SetPillOn(_cdAsk.opts[i],i==pick); if(_cdAsk.opts[i].button) _cdAsk.opts[i].button.interactable=false; }
        }
        /// <summary>
        /// Switching samples turns the test off and restarts its timer.
        /// </summary>
        void CdSelect(int i){ _cdCur=i; _cdOn=false; _cdTOn=0;
            MarkChoice(_cdSubPills,i); CdBuildSample(); CdAskUI();
            // A sample that has already been tested shows its explanation s.x; otherwise the
            // prompt to guess is shown.
            var s=CdSubs[i]; Note(_cdMsg,_cdDone.Contains(s.k)?s.x:"আগে ওপরে অনুমান করুন, তারপর নিচের \"পরীক্ষা করুন\" বোতাম চাপুন।",0);
            HideResult(); CdUI(); }
        void CdPickOpt(int k)
        {
            // Only the first guess per sample counts.
            var s=CdSubs[_cdCur]; if(_cdPick.ContainsKey(s.k)) return; _cdPick[s.k]=k; CdAskUI();
            Note(_cdMsg,"অনুমান জমা হলো। এবার নিচের \"পরীক্ষা করুন\" বোতাম চাপুন।",0); CdUI();
        }
        void CdToggleTest()
        {
            var s=CdSubs[_cdCur];
            // The test cannot start without a guess, but it can always be turned off.
            if(!_cdPick.ContainsKey(s.k) && !_cdOn){ Note(_cdMsg,"আগে বাঁয়ের প্রশ্নে অনুমান করুন: বাতি কেমন জ্বলবে?",0); CdUI(); return; }
            _cdOn=!_cdOn; _cdTOn=0; CdUI();
        }
        void CdToggleZoom()
        {
            // Zoom moves the stage root and narrows the view extents from 4.3×3.1 to 1.8×1.35.
            _cdZoom=!_cdZoom; if(_cdRoot) _cdRoot.localPosition=_cdZoom?CdZoomOff:CdOff;
            if(_cdZoom) SetExtents(1.8f,1.35f); else SetExtents(4.3f,3.1f);
            CdUI();
        }
    }
}
