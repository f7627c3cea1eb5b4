namespace TorsaTra._SSC.Chemistry.Ch8.Energy {
using System.Collections.Generic;using UnityEngine;using UnityEngine.UI;using TMPro;
/// <summary>Dữ liệu cấu trúc phân tử (cây nguyên tử) và bố trí nguyên tử trong không gian.</summary>
public partial class ChemEnergyLab
{
    // Công thức cấu trúc (cây nguyên tử)
    static Nd N(string e, params Nd[] ch) => new(e, ch);
    /// <summary>
    /// Filled on first access and cached in _spec, so later reads return the same dictionary. bent
    /// and pyr only change the directions of a root with two or three branches.
    /// </summary>
    static Dictionary<string,Sp> Spec { get { if (_spec != null) return _spec; var D = new Dictionary<string,Sp>();
        D["H2"]=new Sp{parts=new[]{N("H",N("H"))}}; D["O2"]=new Sp{parts=new[]{N("O",N("O"))}}; D["N2"]=new Sp{parts=new[]{N("N",N("N"))}}; D["Cl2"]=new Sp{parts=new[]{N("Cl",N("Cl"))}};
        D["I2"]=new Sp{parts=new[]{N("I",N("I"))}}; D["HI"]=new Sp{parts=new[]{N("I",N("H"))}}; D["HCl"]=new Sp{parts=new[]{N("Cl",N("H"))}}; D["NO"]=new Sp{parts=new[]{N("N",N("O"))}};
        D["H2O"]=new Sp{parts=new[]{N("O",N("H"),N("H"))}, bent=true}; D["CO2"]=new Sp{parts=new[]{N("C",N("O"),N("O"))}}; D["CH4"]=new Sp{parts=new[]{N("C",N("H"),N("H"),N("H"),N("H"))}};
        D["NH3"]=new Sp{parts=new[]{N("N",N("H"),N("H"),N("H"))}, pyr=true};

        // Muối & oxit
        D["NaCl"]=new Sp{parts=new[]{N("Na",N("Cl"))}}; D["NaOH"]=new Sp{parts=new[]{N("O",N("Na"),N("H"))}, bent=true}; D["MgO"]=new Sp{parts=new[]{N("Mg",N("O"))}};
        D["Mg"]=new Sp{parts=new[]{N("Mg")}}; D["CaO"]=new Sp{parts=new[]{N("Ca",N("O"))}}; D["CaCO3"]=new Sp{parts=new[]{N("C",N("O",N("Ca")),N("O"),N("O"))}};
        // Hợp chất clorua
        D["PCl5"]=new Sp{parts=new[]{N("P",N("Cl"),N("Cl"),N("Cl"),N("Cl"),N("Cl"))}}; D["PCl3"]=new Sp{parts=new[]{N("P",N("Cl"),N("Cl"),N("Cl"))}, pyr=true};
        D["FeCl2"]=new Sp{parts=new[]{N("Fe",N("Cl"),N("Cl"))}}; D["FeCl3"]=new Sp{parts=new[]{N("Fe",N("Cl"),N("Cl"),N("Cl"))}};

        // Kim loại, axit và muối sunfat / nitrat
        D["Zn"]=new Sp{parts=new[]{N("Zn")}}; D["H2SO4"]=new Sp{parts=new[]{N("S",N("O",N("H")),N("O",N("H")),N("O"),N("O"))}};
        D["ZnSO4"]=new Sp{parts=new[]{N("S",N("O",N("Zn")),N("O"),N("O"),N("O"))}}; D["AgNO3"]=new Sp{parts=new[]{N("N",N("O",N("Ag")),N("O"),N("O"))}};
        D["AgCl"]=new Sp{parts=new[]{N("Ag",N("Cl"))}}; D["NaNO3"]=new Sp{parts=new[]{N("N",N("O",N("Na")),N("O"),N("O"))}};
        D["FeSO4"]=new Sp{parts=new[]{N("S",N("O",N("Fe")),N("O"),N("O"),N("O"))}}; D["FeOH2"]=new Sp{parts=new[]{N("Fe",N("O",N("H")),N("O",N("H")))}};
        D["Na2SO4"]=new Sp{parts=new[]{N("S",N("O",N("Na")),N("O",N("Na")),N("O"),N("O"))}};

        // Hợp chất silic và CuSO4
        D["SiCl4"]=new Sp{parts=new[]{N("Si",N("Cl"),N("Cl"),N("Cl"),N("Cl"))}}; D["SiOH4"]=new Sp{parts=new[]{N("Si",N("O",N("H")),N("O",N("H")),N("O",N("H")),N("O",N("H")))}}; D["CuSO4"]=new Sp{parts=new[]{N("S",N("O",N("Cu")),N("O"),N("O"),N("O"))}};

        // Hợp chất hữu cơ & bazơ
        D["UREA"]=new Sp{parts=new[]{N("C",N("O"),N("N",N("H"),N("H")),N("N",N("H"),N("H")))}}; D["C2H4"]=new Sp{parts=new[]{N("C",N("C",N("H"),N("H")),N("H"),N("H"))}};
        D["CH3Cl"]=new Sp{parts=new[]{N("C",N("H"),N("H"),N("H"),N("Cl"))}}; D["CaOH2"]=new Sp{parts=new[]{N("Ca",N("O",N("H")),N("O",N("H")))}};

        // Nhóm iot
        D["NaI"]=new Sp{parts=new[]{N("Na")}}; D["OHI"]=new Sp{parts=new[]{N("O",N("H"))}}; D["ClI"]=new Sp{parts=new[]{N("Cl")}};

        // Muối amoni & tinh thể ngậm nước (nhiều phần, đặt lệch bằng offs)
        D["NH4I"]=new Sp{parts=new[]{N("N",N("H"),N("H"),N("H"),N("H"))}}; D["NH4Cl"]=new Sp{parts=new[]{N("N",N("H"),N("H"),N("H"),N("H")),N("Cl")}, offs=new[]{new Vector3(-.6f,0,0),new Vector3(.95f,0,0)}};
        // Cu has five branches, laid out as the three PL3 directions plus forward and back. The
        // fifth water is a separate part, placed by the second offs entry.
        D["CuSO45"]=new Sp{parts=new[]{N("Cu",N("O",N("S",N("O"),N("O"),N("O"))),N("O",N("H"),N("H")),N("O",N("H"),N("H")),N("O",N("H"),N("H")),N("O",N("H"),N("H"))),N("O",N("H"),N("H"))},offs=new[]{Vector3.zero,new Vector3(0,-1.9f,.6f)}};
        D["NH4CNO"]=new Sp{parts=new[]{N("N",N("H"),N("H"),N("H"),N("H")),N("C",N("N"),N("O"))}, offs=new[]{new Vector3(-.75f,0,0),new Vector3(.85f,0,0)}};

        // POLYMER
        D["POLY"]=new Sp{poly=true};
        _spec=D; return D; } }

    /// <summary>Bán kính hiển thị của nguyên tử theo nguyên tố.</summary>
    static float AR(string e)=> e switch{"H"=>.17f,
        "C"=>.27f,"N"=>.26f,"O"=>.25f,"Cl"=>.33f,"I"=>.4f,"Na"=>.36f,"Mg"=>.33f,"Ca"=>.38f,
        "Ba"=>.38f,"Ag"=>.34f,_ =>.32f }; // Fe, Si, Zn, Cu, K...
    /// <summary>
    /// n is the child count and is at least 1, because leaves return before asking. Arrays are
    /// cloned, so the shared PYR, PL3 and T4 arrays are not changed through the result.
    /// </summary>
    static Vector3[] RootDirs(int n, Sp d) => n switch{
        1=>new[]{Vector3.right},
        2=>d.bent ? new[]{new Vector3(.8f,-.6f,0),new Vector3(-.8f,-.6f,0)} : new[]{Vector3.right,Vector3.left},
        3=>(Vector3[])(d.pyr? PYR: PL3).Clone(), 4=>(Vector3[])T4.Clone(),
        5=>new[]{PL3[0],PL3[1],PL3[2],Vector3.forward,Vector3.back},
        _=>new[]{Vector3.right,Vector3.left,Vector3.up,Vector3.down,Vector3.forward,Vector3.back} };
    /// <summary>
    /// Returns three directions 120° (2.0944 rad) apart, each with −1/3 along u and 0.9428 (√(8/9))
    /// across it. For unit u each is unit length and about 109.5° from u. The helper axis switches
    /// to right when u is nearly vertical, so the cross product stays non-zero.
    /// </summary>
    static Vector3[] TetFill(Vector3 u){ var t=Vector3.Cross(u,Mathf.Abs(u.y)<.9f?Vector3.up:Vector3.right).normalized; var b=Vector3.Cross(u,t).normalized;
        var r=new Vector3[3]; for(int i=0;i<3;i++){float a=i*2.0944f; r[i]=u*(-1f/3)+t*(.9428f*Mathf.Cos(a)) + b*(.9428f*Mathf.Sin(a));} return r; }

    /// <summary>Layout cây: nút gốc dùng hướng theo số nhánh, nút con lấp các hướng tứ diện quanh liên kết về nút cha.</summary>
    static void LayoutTree(Nd t, Sp d, Vector3 off, List<LA> outL)
    { void Rec(Nd node, Vector3 pos, Vector3 back, int pi)
      { int me=outL.Count; outL.Add(new LA{e=node.e,p=pos,pa=pi});
        if(node.ch.Length==0) return;
        Vector3[] dirs = pi<0? RootDirs(node.ch.Length,d): TetFill(back);  // gốc: hướng theo số nhánh; con: tứ diện
        // A fourth or later child reuses a direction through i%dirs.Length. Bond length is 1.25
        // times both radii: O–H gives (.25+.17)*1.25 = .525.
        for(int i=0;i<node.ch.Length;i++){ var ch=node.ch[i]; Vector3 di=dirs[i%dirs.Length]; float r=(AR(node.e)+AR(ch.e))*1.25f;
            Rec(ch, pos + di*r, -( di), me); } }
        // Entries go in depth-first order, and pa indexes outL itself (−1 for a root), counted
        // after any entries already there, so several parts can share one list. The root's back
        // vector is unused.
        Rec(t, off, Vector3.zero, -1); }
}
}
