/*
 * Builds and animates three group-chemistry experiments inside TableLab: alkali metals dropped
 * into water, halogen jars taken through three ordered reaction steps, and noble-gas discharge
 * tubes beside coin metals and coloured salts. BuildGrStage creates every object once under
 * _grRoot and keeps handles in the _gr fields. The other methods move, show, hide and retint those
 * handles rather than create new ones, so BuildGrStage must run first; UpdateGr returns early
 * until _grRoot exists. GrChoose sets _grMode, which decides which set is visible and which
 * per-frame step UpdateGr runs. Progress lives in _grState, _grT, _grPink, _grStep and _grDone,
 * and GrUI rereads them after each change to refresh the buttons.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem.UI;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch4.Periodic {
    public partial class TableLab {
        /// <summary>
        /// Positions here are repeated elsewhere: GrAlkStep and GrFreshWater recompute beaker x as
        /// -3+i*3, and GrHalStep bursts at the flash point (1.4,1.9,0.2), so moving an object means
        /// changing those places too.
        /// </summary>
        void BuildGrStage() {
            // Effects placed later with PuffAt and Burst add GrOff to local coordinates by hand,
            // so they line up only while this offset is the root's position.
            _grRoot = Node("Groups Model", _view).transform; _grRoot.localPosition=GrOff;
            var root=_grRoot;
            LabBench(root,11.0f,4.6f,Vector3.zero);
            // Set index equals mode index; GrChoose shows only _grSet[m].
            for (int s=0;s<3;s++) _grSet[s]=Node("Set "+s,root).transform;

            // SET 0: ক্ষার ধাতু + পানি, এক সারিতে গোলাপি রঙ ও জ্বালা Li, Na, K
            var g0=_grSet[0];
            for (int i=0;i<3;i++){
                // Beaker x is -3, 0 and 3 for i = 0, 1, 2.
                float bx=i*3f-3f;
                _grBk[i]=MakeBeaker(g0,"Beaker "+GrAlk[i],0.5f,0.6f,Hex("d0ebff",0.35f)); _grBk[i].g.localPosition=new Vector3(bx,0,0);
                // GrWaterY reads the beaker created on the line above, so the beaker must exist
                // before the piece and fizz are placed.
                float wy=GrWaterY(i);
                _grPiece[i]=Node("Piece "+GrAlk[i],g0).transform;
                Box(_grPiece[i],"Metal",Lit("alkali_metal",Hex("c9ced6",1),0.50f,0.75f),Vector3.zero,new Vector3(0.22f,0.14f,0.18f));
                _grPiece[i].localPosition=new Vector3(bx,wy+1.6f,0);
                // Bubbles start 0.05 below the water surface and rise to 0.3 above it.
                _grFizz[i]=MakeFizz(g0,30,0.05f); _grFizz[i].origin=new Vector3(bx,wy-0.05f,0); _grFizz[i].radius=0.12f; _grFizz[i].top=wy+0.3f;
                var l=Tag3D(g0,GrAlk[i]+" + পানি",Hex("e9ecef",1),2.6f,new Vector3(bx,1.9f,-0.1f)); l.fontStyle=FontStyles.Bold;
                // Bottles sit at x -4.6, -3.85 and -3.1, apart from the beakers.
                ReagentBottle(g0,"Bottle "+GrAlk[i],GrAlk[i]+" (কেরোসিনে)",Hex("fff3bf",0.3f),new Vector3(-4.6f+i*0.75f,0,1.6f),0.7f);
            }
            // One flame is shared; only the third metal's reaction raises its target and moves it
            // onto the piece.
            _grKFlame=MakeFlame(g0,"Potassium Flame",Vector3.zero,0.55f);
            DropperBottle(g0,"Phenolphthalein","ফেনলফথ্যালিন",Hex("f8f9fa",0.3f),new Vector3(4.5f,0,1.3f));

            // SET 1: হ্যালোজেন অণু X₂ — রং গাঢ়ত্বের ধারা + H₂-এর সাথে বিক্রিয়ার তীব্রতা
            var g1=_grSet[1]; var jarM=JarMesh(0.42f,1.5f);
            for (int i=0;i<4;i++){
                // Jars are 1.15 apart: x -4.3, -3.15, -2.0 and -0.85.
                var h=GrHal[i]; var cen=new Vector3(-4.3f+i*1.15f,0,0.9f);
                var jar=Node("Jar "+h.k,g1).transform; jar.localPosition=cen; _grJar[i]=jar;
                Solid(jar,"Glass",jarM,RealGlass,Vector3.zero);
                Cyl(jar,"Lid",Steel,new Vector3(0,1.56f,0),new Vector3(0.95f,0.06f,0.95f));
                var col=Hex(h.col,1);
                // h.ph chooses the contents: 0 draws a gas column, 1 a liquid with vapour,
                // anything else crystals with vapour. The F gas gets alpha 0.22, other gases 0.42.
                if (h.ph==0){ // গ্যাসীয় হ্যালোজেন: রঙিন গ্যাসের মেঘ
                    Cyl(jar,"Gas",Glass("halogen_gas_"+h.k,new Color(col.r,col.g,col.b,h.k=="F"?0.22f:0.42f),0.6f,col*0.12f),new Vector3(0,0.76f,0),new Vector3(0.76f,1.38f,0.76f)).shadowCastingMode=ShadowCastingMode.Off;
                } else if (h.ph==1){ // Br₂: গাঢ় লাল তরল + বাদামী বাষ্প
                    Cyl(jar,"Liquid",Glass("bromine_liquid",new Color(col.r,col.g,col.b,0.92f),0.7f),new Vector3(0,0.22f,0),new Vector3(0.76f,0.34f,0.76f));
                    Cyl(jar,"Vapour",Glass("bromine_vapour",new Color(0.72f,0.25f,0.05f,0.22f),0.5f),new Vector3(0,0.95f,0),new Vector3(0.76f,1.0f,0.76f)).shadowCastingMode=ShadowCastingMode.Off;
                } else { // I₂: কালো চকচকে কেলাস + বেগুনি বাষ্প
                    var dark=Lit("iodine_crystal",Hex("3b2259",1),0.45f,0.6f);
                    // Each crystal sits at angle c*2.3 radians and distance 0.22*(c%3)*0.5, so
                    // distances cycle 0, 0.11, 0.22 and every third crystal lands at the centre.
                    for (int c=0;c<12;c++) Solid(jar,"Crystal",BoxMesh,dark,
                        new Vector3(Mathf.Cos(c*2.3f)*0.22f*(c%3)*0.5f,0.09f,Mathf.Sin(c*2.3f)*0.22f*(c%3)*0.5f),
                        new Vector3(0.12f,0.05f,0.09f),Quaternion.Euler(c*30,c*47,c*13),false);
                    Cyl(jar,"Vapour",Glass("iodine_vapour",new Color(0.45f,0.2f,0.6f,0.16f),0.5f),new Vector3(0,0.8f,0),new Vector3(0.76f,1.3f,0.76f)).shadowCastingMode=ShadowCastingMode.Off;
                }
                var lb=Tag3D(g1,h.k+"<sub>2</sub>",Color.white,3.0f,cen+new Vector3(0,2.0f,-0.1f)); lb.fontStyle=FontStyles.Bold;
            }
            // The ring is moved under the chosen jar by GrPickHal.
            _grJarSel=Torus(g1,"Selected Jar",0.55f,0.03f,Lit("jar_select",Hex("ffd43b",1),0.30f,0,Hex("ffd43b",1)*0.9f)).transform;

            var rs=RetortStand(g1,new Vector3(0.6f,0,0.6f),3.6f); Clamp(rs,2.1f,0.8f);
            _grRx=MakeTube(g1,"Reaction Tube",0.020f,Hex("ffffff",0.05f)); _grRx.g.localPosition=new Vector3(1.4f,0.9f,0.4f); _grRx.g.localScale=Vector3.one*0.6f;
            // The renderer is cached so GrHalUpdate can retint the flash every frame without a
            // lookup.
            _grFlash=Glow(g1,Hex("ffffff",1),1.6f,"Reaction Flash",false); _grFlash.localPosition=new Vector3(1.4f,1.9f,0.2f); _grFlashR=_grFlash.GetComponent<MeshRenderer>();
            _grWater=MakeBeaker(g1,"Water Beaker",0.5f,0.6f,Hex("d0ebff",0.35f)); _grWater.g.localPosition=new Vector3(3.6f,0,0);
            // The paper leans beside the water beaker at x 3.6, where the acid step turns it red.
            _grLitmus=Node("Litmus",g1).transform; _grLitmus.localPosition=new Vector3(3.95f,1.15f,-0.2f); _grLitmus.localRotation=Quaternion.Euler(0,0,-12f);
            _grLitmusR=Box(_grLitmus,"Paper",Lit("litmus_paper",Color.white,0.1f,0f),Vector3.zero,new Vector3(0.14f,1.3f,0.02f));
            // This fizz stays idle until step three sets its rate for the CO₂ bubbles.
            _grWaterFizz=MakeFizz(g1,30,0.05f); _grWaterFizz.origin=new Vector3(3.6f,0.15f,0); _grWaterFizz.radius=0.5f; _grWaterFizz.top=1.0f;
            // The chips are hidden by GrPickHal and shown above the beaker in step three.
            _grChips=Node("Limestone",g1).transform;
            // Chips spread over x -0.26 to 0.26 and alternate between z 0 and 0.1.
            var cm=Lit("marble_chip",Hex("eceae4",1),0.28f); for (int i=0;i<5;i++) Solid(_grChips,"Chip",BoxMesh,cm,new Vector3((i-2)*0.13f,0,(i%2)*0.1f),new Vector3(0.13f,0.10f,0.12f),Quaternion.Euler(i*25,i*40,i*15),false);
            var l1=Tag3D(g1,"পানি + নীল লিটমাস",Hex("e9ecef",1),2.4f,new Vector3(3.6f,1.9f,-0.2f)); l1.fontStyle=FontStyles.Bold;
            var l2=Tag3D(g1,"H<sub>2</sub> + X<sub>2</sub>",Hex("e9ecef",1),2.4f,new Vector3(1.4f,3.2f,0.2f)); l2.fontStyle=FontStyles.Bold;
            ReagentBottle(g1,"CaCO3 Jar","CaCO<sub>3</sub>",Hex("f1f3f5",0.9f),new Vector3(4.8f,0,1.4f),0.75f);

            // SET 2: ইলেকট্রন বিন্যাস — নিষ্ক্রিয় গ্যাস টিউব + মুদ্রা ধাতু + রঙিন যৌগ
            var g2=_grSet[2];
            Box(g2,"Tube Board",Slate,new Vector3(-0.4f,2.0f,1.55f),new Vector3(7.2f,3.6f,0.12f));
            var noble=Unlit("noble_core",Color.white,true);
            for (int i=0;i<5;i++){
                // Tube x runs -3 to 2.2 in steps of 1.3; the cable's end points at x -3 and 2.2
                // match the outer tubes.
                float tx=-3f+i*1.3f; var tube=Node("Tube "+GrNoble[i],g2).transform; tube.localPosition=new Vector3(tx,2.1f,1.25f);
                Cyl(tube,"Glass",Glass("discharge_glass",Hex("e7f5ff",0.22f),0.8f),Vector3.zero,new Vector3(0.36f,2.2f,0.36f)).shadowCastingMode=ShadowCastingMode.Off;
                Cyl(tube,"Electrode Top",Steel,new Vector3(0,1.15f,0),new Vector3(0.4f,0.18f,0.4f));
                Cyl(tube,"Electrode Bottom",Steel,new Vector3(0,-1.15f,0),new Vector3(0.4f,0.18f,0.4f));
                // Cores and glows are kept so GrNobleUpdate can fade them with the power level.
                _grCore[i]=Cyl(tube,"Core",noble,Vector3.zero,new Vector3(0.22f,2.0f,0.22f));
                _grTubeGlow[i]=Glow(tube,Hex(GrNobleHex[i],1),2.4f,"Tube Glow",false);
                var lb=Tag3D(g2,GrNoble[i],Color.white,3.0f,new Vector3(tx,3.6f,1.1f)); lb.fontStyle=FontStyles.Bold;
                Tag3D(g2,GrNobleConf[i],Hex("ced4da",1),2.0f,new Vector3(tx,0.6f,1.1f));
            }
            Cable(g2,Rubber,0.04f,new Vector3[]{new Vector3(-3,3.35f,1.3f),new Vector3(-0.4f,3.7f,1.4f),new Vector3(2.2f,3.35f,1.3f)});
            // মুদ্রা ধাতু: তামা, রূপা, সোনা
            for (int i=0;i<3;i++){
                // Coins sit at x -4.3, -3.3 and -2.3; the sparkle position in GrNobleUpdate uses
                // the same spacing.
                var cp=new Vector3(-4.3f+i*1.0f,0.06f,-1.1f);
                _grCoinR[i]=Cyl(g2,"Coin "+GrCoin[i],Lit("coin_"+GrCoin[i],Hex(GrCoinHex[i],1),0.55f,0.9f),cp,new Vector3(0.8f,0.07f,0.8f),Quaternion.Euler(-12,0,0));
                var lb=Tag3D(g2,GrCoin[i],Color.white,2.6f,cp+new Vector3(0,0.6f,0)); lb.fontStyle=FontStyles.Bold;
            }
            Tag3D(g2,"মুদ্রা ধাতু (গ্রুপ ১১)",Hex("ffe066",1),2.4f,new Vector3(-3.3f,1.2f,-1.1f));
            // অবস্থান্তর ধাতুর রঙিন যৌগ (৬টি)
            TubeRack(g2,new Vector3(3f,0,-0.9f),6,0.48f);
            for (int i=0;i<6;i++){
                // Tubes run x 1.8 to 4.2 in steps of 0.48, centred on the rack at 3.0 with its
                // 0.48 spacing; labels alternate between heights 1.85 and 2.15 so neighbours sit
                // apart.
                var t=MakeTube(g2,"Salt "+i,0.55f,Hex(GrSaltHex[i],0.9f)); t.g.localPosition=new Vector3(1.8f+i*0.48f,0.15f,-0.9f); t.g.localScale=Vector3.one*0.42f;
                Tag3D(g2,GrSalt[i],Hex("dee2e6",1),2.2f,new Vector3(1.8f+i*0.48f,i%2==0?1.85f:2.15f,-1f));
            }
            Tag3D(g2,"অবস্থান্তর ধাতুর রঙিন যৌগ",Hex("ffe066",1),2.4f,new Vector3(3f,2.6f,-1f));

            Realize(root);
        }

        /// <summary>
        /// Water surface height is 0.08 plus fill level times beaker height; before the beakers
        /// exist it returns 1.
        /// </summary>
        float GrWaterY(int i){ return _grBk[i]==null?1:0.08f+_grBk[i].level*_grBk[i].h; }

        // ---------------- interaction ----------------
        void GrClick(Vector2 pos){
            // Mode 1 picks among the jars; mode 2 has no click action.
            if (_grMode==1){
                int j=Pick(pos,_grJar); if (j>=0){ GrPickHal(j); return; }
            } else if (_grMode==0){
                // ছবিতে চাপ: বিকারে চাপ দিলেও টুকরো পানিতে পড়ে
                int b=Pick(pos, _grBk[0]==null?new List<Transform>():new List<Transform>{_grBk[0].g,_grBk[1].g,_grBk[2].g});
                // Pick's index follows the beaker order, which is the GrAlk order, so a beaker
                // click drops that beaker's own metal.
                if (b>=0) GrDrop(b);
            }
        }

        void GrDrop(int i){
            // States are 0 waiting, 1 falling, 2 reacting, 3 finished; a piece drops only from 0,
            // so repeated clicks do nothing until GrFreshWater.
            if (_grState[i]!=0) return;
            // The timer restarts so the fall begins 1.6 above the water.
            _grState[i]=1; _grT[i]=0; _grPiece[i].gameObject.SetActive(true);
            Note(_grMsg,GrAlk[i]+"-এর ছোট টুকরো পানিতে ফেলা হলো। দেখুন কী হয়।",0);
            GrUI();
        }

        /// <summary>
        /// Returns all three beakers to state 0 with pieces back at their start height, clear
        /// water, no bubbles and the flame off.
        /// </summary>
        void GrFreshWater(){
            for (int i=0;i<3;i++){
                _grState[i]=0; _grT[i]=0; _grPink[i]=0;
                if (_grPiece[i]){ _grPiece[i].gameObject.SetActive(true); _grPiece[i].localScale=Vector3.one; _grPiece[i].localPosition=new Vector3(-3f+i*3f,GrWaterY(i)+1.6f,0); }
                ClearFizz(_grFizz[i]);
                if (_grBk[i]!=null) TintColor(_grBk[i].liquid,Hex("d0ebff",0.35f));
            }
            if (_grKFlame!=null){ _grKFlame.target=0; _grKFlame.on=0; StepFlame(_grKFlame,0,0); }
        }

        void GrAlkStep(float dt){
            for (int i=0;i<3;i++){
                float bx=-3f+i*3f, wy=GrWaterY(i);
                if (_grState[i]==1){
                    // The timer rises at 1.8 per second, so the fall takes about 0.56 s; p*p
                    // accelerates it, e.g. at p = 0.5 the piece has covered a quarter of the drop.
                    _grT[i]+=dt*1.8f; float p=Mathf.Clamp01(_grT[i]);
                    _grPiece[i].localPosition=new Vector3(bx,Mathf.Lerp(wy+1.6f,wy+0.04f,p*p),0);
                    if (p>=1){ _grState[i]=2; _grT[i]=0; }
                } else if (_grState[i]==2){
                    _grT[i]+=dt;
                    // f runs from 1 down to 0 over GrAlkLife[i] seconds and drives the shrinking.
                    float life=GrAlkLife[i], f=1-_grT[i]/life;
                    // তিনটি ভিন্ন চালচলন: Li ধীর ঘোরা, Na লাফিয়ে, K প্রচণ্ড দ্রুত
                    float spd=_grT[i]*GrAlkSpd[i]*3f, rad=0.15f+0.35f*Mathf.Clamp01(GrAlkSpd[i]);
                    Vector3 np=new Vector3(bx+Mathf.Cos(spd)*rad,wy+0.04f,Mathf.Sin(spd)*rad*0.8f);
                    _grPiece[i].localPosition=np;
                    // The first metal shrinks evenly from 1 to 0.3; the others are flattened to
                    // 0.7 height and shrink from 0.9 to 0.25.
                    _grPiece[i].localScale=i==0?Vector3.one*Mathf.Lerp(0.3f,1f,f):new Vector3(1f,0.7f,1f)*Mathf.Lerp(0.25f,0.9f,f);
                    if (i==1){ _grPiece[i].localRotation=Quaternion.Euler(0,spd*60,0); } // Na প্রদক্ষিণ করছে, লাফাচ্ছে
                    _grFizz[i].origin=np-new Vector3(0,0.06f,0); _grFizz[i].rate=8+30*GrAlkSpd[i];
                    // The pink tint reaches full strength after 70% of the reaction time and then
                    // stays there.
                    _grPink[i]=Mathf.Min(1f,_grPink[i]+dt/(life*0.7f));
                    TintColor(_grBk[i].liquid,Color.Lerp(Hex("d0ebff",0.35f),Hex("f06595",0.75f),_grPink[i]));
                    // Each frame the flame follows the K piece, 0.12 above it.
                    if (i==2){ _grKFlame.target=1; _grKFlame.root.localPosition=np+new Vector3(0,0.12f,0); }
                    // Na-এর ওপর সাদা ধোঁয়া
                    if (i==1 && Random.value<dt*4f) PuffAt(GrOff+np+Vector3.up*0.1f,new Vector3(Rnd(-0.1f,0.1f),0.4f,0),Hex("f1f3f5",0.35f),0.08f,0.8f);
                    // At the end the piece hides and bubbling stops; state 3 blocks further drops.
                    if (_grT[i]>=life){
                        _grState[i]=3; _grPiece[i].gameObject.SetActive(false); _grFizz[i].rate=0;
                        if (i==2) _grKFlame.target=0;
                        string[] act={"Li ধীরে, শান্তভাবে বুদবুদ দিয়ে মিলিয়ে গেল।","Na গলে ছোট বল হয়ে পানির ওপর ছুটে বেড়াল।","K সবচেয়ে জোরে: বেগুনি শিখায় জ্বলে উঠল!"};
                        Note(_grMsg,act[i]+" পানি গোলাপি: ক্ষার "+GrAlk[i]+"OH তৈরি হয়েছে। 2"+GrAlk[i]+" + 2H<sub>2</sub>O → 2"+GrAlk[i]+"OH + H<sub>2</sub>↑",1);
                        GrUI();
                    }
                }
            }
            // Potassium-এর বেগুনি শিখা
            StepTintFlame(_grKFlame,dt,_clock,new Color(0.78f,0.49f,1f,0.9f),new Color(0.95f,0.9f,1f,0.9f));
        }

        // ----- হ্যালোজেন -----
        void GrPickHal(int k){
            // Choosing a jar restarts its steps at 0; choosing index 2 sets _grSawBr.
            _grHi=k; _grStep=0; if (k==2) _grSawBr=true;
            if (_grJarSel) _grJarSel.localPosition=_grJar[k].localPosition+new Vector3(0,0.03f,0);
            // Litmus, water, chips and bubbles go back to their starting look so the steps can run
            // again.
            _grRed=0; TintColor(_grLitmusR,Hex("4dabf7",1)); TintColor(_grWater.liquid,Hex("d0ebff",0.35f));
            if (_grChips) _grChips.gameObject.SetActive(false);
            ClearFizz(_grWaterFizz); if (_grWaterFizz!=null) _grWaterFizz.rate=0;
            Note(_grMsg,GrHal[k].n+": "+GrHal[k].st+"। এবার \"১. H<sub>2</sub>-এর সাথে বিক্রিয়া\" চাপুন।");
            GrUI();
        }

        void GrHalStep(int s){
            // Step s is allowed only if s ≤ _grStep. Repeating an earlier step resets progress:
            // after three steps _grStep is 3, and pressing step 1 again sets it to 1, which
            // disables step 3 again in GrUI.
            var h=GrHal[_grHi]; if (s>_grStep){ ShowResult("ধাপগুলো ক্রমে করুন: আগে ১., তারপর ২., তারপর ৩.।",2); return; }
            // Columns 2 to 4 of the jar's row hold the results of steps 0 to 2; ResetGr clears the
            // same columns.
            _grStep=s+1; _grDone[_grHi,s]=true; var sum=_grRows[_grHi];
            if (s==0){
                // Flash time falls with jar index: 1.4, 1.1, 0.6, 0.3 s. The burst count is 50,
                // 34, then 14 for both later jars, and its size is 1.6-0.3*index.
                _grFlashT=_grHi==0?1.4f:_grHi==1?1.1f:_grHi==2?0.6f:0.3f;
                Burst(GrOff+new Vector3(1.4f,1.9f,0.2f),Hex(h.col,1),_grHi==0?50:_grHi==1?34:14,1.6f-_grHi*0.3f,0.1f,0.5f);
                SetText(sum[2],"H"+h.k+" ("+( _grHi<2?"তীব্র":_grHi==2?"ধীরে":"খুব ধীরে")+")");
                Note(_grMsg,"H<sub>2</sub> + "+h.k+"<sub>2</sub> → 2H"+h.k+" (গ্যাস)। তীব্রতা: <b>"+h.v+"</b>। এবার \"২. পানিতে দ্রবীভূত করুন\"।",1);
            } else if (s==1){
                // A tiny positive _grRed starts the reddening, which GrHalUpdate advances only
                // while the value is between 0 and 1.
                _grRed=0.001f; SetText(sum[3],"এসিড, লিটমাস লাল");
                Note(_grMsg,"H"+h.k+" পানিতে দ্রবীভূত হয়ে <b>"+h.acid+"</b> হলো। নীল লিটমাস লাল হচ্ছে।",1);
            } else {
                // The chips appear at y 1.8 and GrHalUpdate lowers them into the beaker.
                _grChips.gameObject.SetActive(true); _grChips.localPosition=new Vector3(3.6f,1.8f,0);
                _grWaterFizz.rate=40; SetText(sum[4],"CO<sub>2</sub> বুদবুদ");
                Note(_grMsg,"চুনাপাথর (CaCO<sub>3</sub>) থেকে CO<sub>2</sub> বুদবুদ বেরোচ্ছে, তৈরি হচ্ছে "+h.salt+"। চারটি হ্যালোজেনের এসিডই এমন করে: একই গ্রুপ, একই ধর্ম।",1);
            }
            GrUI();
        }

        void GrHalUpdate(float dt){
            if (_grFlashT>0){
                _grFlashT=Mathf.Max(0,_grFlashT-dt);
                // The colour is moved halfway to white; alpha equals the remaining flash seconds
                // capped at 1, times glowStrength. Scale grows from 1.2 at 1.4 s left to 2.04 at
                // 0.
                var c=Hex(GrHal[_grHi].col,1); TintColor(_grFlashR,new Color(Mathf.Lerp(c.r,1,0.5f),Mathf.Lerp(c.g,1,0.5f),Mathf.Lerp(c.b,1,0.5f),Mathf.Clamp01(_grFlashT)*glowStrength));
                _grFlash.localScale=Vector3.one*(1.2f+(1.4f-_grFlashT)*0.6f);
            } else TintColor(_grFlashR,Color.clear);
            // The litmus goes from blue to red in about 2 s, at 0.5 per second.
            if (_grRed>0 && _grRed<1){ _grRed=Mathf.Min(1,_grRed+dt*0.5f); TintColor(_grLitmusR,Color.Lerp(Hex("4dabf7",1),Hex("e03131",1),_grRed)); }
            // The chips drop at 3 units per second toward y 0.15 and stop moving once y is 0.2 or
            // lower.
            if (_grChips && _grChips.gameObject.activeSelf && _grChips.localPosition.y>0.2f) _grChips.localPosition=Vector3.MoveTowards(_grChips.localPosition,new Vector3(3.6f,0.15f,0),dt*3f);
            StepFizz(_grWaterFizz,dt);
        }

        // ----- নিষ্ক্রিয় গ্যাস আর মুদ্রা ধাতু -----
        void GrNobleUpdate(float dt){
            // Power fades in or out over 0.4 s.
            _grPowT=Mathf.MoveTowards(_grPowT,_grPower?1:0,dt*2.5f);
            for (int i=0;i<5;i++){
                // The flicker factor swings between 0.75 and 1.05, each tube out of phase by i.
                var c=Hex(GrNobleHex[i],1); float p=_grPowT*(0.9f+0.15f*Mathf.Sin(_clock*37+i));
                TintColor(_grCore[i],new Color(c.r,c.g,c.b,0.9f*p));
                if (_grTubeGlow[i]) TintColor(_grTubeGlow[i].GetComponent<MeshRenderer>(),new Color(c.r,c.g,c.b,0.45f*p*glowStrength));
                // Cores switch off once the power level falls to 0.01 or below.
                if (_grCore[i]) _grCore[i].gameObject.SetActive(_grPowT>0.01f);
            }
            // Shine fades over 0.5 s.
            _grShineT=Mathf.MoveTowards(_grShineT,_grShine?1:0,dt*2f);
            // Emission is the coin colour times 0.35*shine, pulsing between 80% and 100% of that.
            for (int i=0;i<3;i++){ var c=Hex(GrCoinHex[i],1); Tint(_grCoinR[i],c,c*(0.35f*_grShineT*(0.8f+0.2f*Mathf.Sin(_clock*3+i)))); }
            // About six sparkles per second while lit, each at a random coin (Range(0,3) returns 0
            // to 2).
            if (_grShine && Random.value<dt*6) Burst(GrOff+new Vector3(-4.3f+Random.Range(0,3)*1.0f,0.4f,-1.2f),Color.white,3,0.4f,0.05f,0.4f);
        }

        // ---------------- mode ----------------
        void GrChoose(int m){
            _grMode=m; MarkChoice(_grPills,m);
            // Only set m is visible, and _grBook only in mode 1.
            for (int i=0;i<3;i++) if (_grSet[i]) _grSet[i].gameObject.SetActive(i==m);
            if (_grBook) _grBook.gameObject.SetActive(m==1);
            SetText(_grBody,TableContent.GrBody[m]);
            QShow(_grQ[m]);
            string[] a={"নিচের বোতাম বা বিকারে চাপ দিয়ে Li, Na, K-এর টুকরো পানিতে ফেলুন।",
                "একটি গ্যাসজারে চাপ দিন, তারপর ১. ২. ৩. ধাপে পরীক্ষা করুন।",
                "\"বিদ্যুৎ চালু করুন\" চাপুন, তারপর মুদ্রাগুলোতে আলো ফেলুন।"};
            Note(_grMsg,a[m]);
            GrUI();
        }

        /// <summary>
        /// Order matters: fresh water and cleared flags first, then GrPickHal(1) resets the halogen
        /// props and steps, and GrChoose(0) runs last so the alkali set is what shows.
        /// </summary>
        void ResetGr(){
            GrFreshWater();
            for (int i=0;i<4;i++) for (int j=0;j<3;j++) _grDone[i,j]=false;
            // Columns 2 to 4 are the ones GrHalStep fills.
            for (int i=0;i<_grRows.Count;i++) for (int j=2;j<5;j++) SetText(_grRows[i][j],"–");
            _grSawBr=false; _grPower=_grShine=false; _grPowT=_grShineT=0;
            GrPickHal(1);
            foreach (var f in _grQ) QRestart(f);
            GrChoose(0);
            SetExtents(5.8f,3.2f); SetTitle(TableContent.PartLabels[4],Color.white);
            GrUI();
        }

        void UpdateGr(float dt){
            if (!_grRoot) return;
            QTick(_grQ[_grMode],dt);
            // Beaker bubbles step in every mode, not only mode 0.
            for (int i=0;i<3;i++) StepFizz(_grFizz[i],dt);
            // Any mode other than 0 or 1 runs the noble-gas update.
            if (_grMode==0) GrAlkStep(dt); else if (_grMode==1) GrHalUpdate(dt); else GrNobleUpdate(dt);
        }

        void GrUI(){
            int m=_grMode;
            // Each metal's flag is whether it has left state 0.
            ButtonState(_grLi,false,_grState[0]!=0); ButtonState(_grNa,false,_grState[1]!=0); ButtonState(_grK,false,_grState[2]!=0);
            // A step's first flag is whether _grStep has passed it; its second is whether the
            // earlier step is still undone.
            ButtonState(_grS1,_grStep>0,false); ButtonState(_grS2,_grStep>1,_grStep<1); ButtonState(_grS3,_grStep>2,_grStep<2);
            ButtonState(_grPow,_grPower,false); SetPillText(_grPow,_grPower?"বিদ্যুৎ বন্ধ করুন":"বিদ্যুৎ চালু করুন");
            ButtonState(_grLight,_grShine,false);
            if (m==0) ShowActions(_grLi,_grNa,_grK,_grNew);
            else if (m==1) ShowActions(_grS1,_grS2,_grS3);
            else ShowActions(_grPow,_grLight);
            // When there is no _grQ entry for this mode, or it is Over, a fixed three-line guide
            // is shown instead.
            if (_grQ[m]!=null && !_grQ[m].Over) QGuide(_grQ[m]);
            else { Guide(new[]{"বাঁয়ে দল বেছে নিন","নিচের বোতামে পরীক্ষা করুন","ফলাফল পড়ুন"}); PointAll(null,null); }
            UpdateBadge();
        }
        /// <summary>
        /// In halogen mode the badge names the chosen element's molecule.
        /// </summary>
        string GrBadge(){ return _grMode==0?"ক্ষার ধাতু · গ্রুপ ১":_grMode==1?GrHal[_grHi].k+"<sub>2</sub> · গ্রুপ ১৭":"গ্রুপ ১৮ · ১১"; }
    }
}
