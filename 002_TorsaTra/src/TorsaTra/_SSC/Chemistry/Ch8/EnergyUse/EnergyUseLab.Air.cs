/*
 * Builds the controls panel and the info pane for the acid-rain and greenhouse part of the energy
 * lab, and stores both roots in slot 3 of `_ctrlRoots` and `_panes`. Sliders, pills and buttons
 * write into shared state such as smoke level, clean-fuel flag, lake pH and CO2 ppm, then ask for
 * a UI refresh. Two question flows share one ask card and one note card, and each question's check
 * reads that live state to decide when the prediction has been tested. The info pane holds meters
 * and text blocks, and its meter lists are rebuilt in a fixed order.
 */
using System;
using System.Collections.Generic;
using TextEl = TMPro.TextMeshProUGUI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch8.EnergyUse {

/// "8.2.4-5 Environment": acid rain (city, cloud and lake), the acid-forming reactions, and the
/// greenhouse effect, each with its own question flow.
public partial class EnergyUseLab {

    // -------------------------------------------------------------------- UI: air
    void BuildAgControls(Transform content) {
        var p = VBox(content, 10, "Air Panel");
        // The selector lists three modes, and `SetAgMode` receives the picked position (0 city and
        // lake, 1 reactions, 2 greenhouse).
        _agModes = Modes(p, new[] { "শহর, মেঘ আর হ্রদ", "বিক্রিয়াগুলো গড়ুন", "গ্রিনহাউস প্রভাব" },
            v => SetAgMode(v));

        // acid rain
        _acEBox = VBox(p, 6, "Smoke Input");
        // The smoke slider runs from 0 to 100 and hands each value to `AcSetE`, and the row's
        // readout text is kept in `_acEText`.
        _acEText = SliderRow(_acEBox, "কারখানার ধোঁয়া (দূষণ)", out _acESlider, 0, 100, Hex("868e96"), v => AcSetE(v));
        var names = new string[AcRxs.Length];
        // Each pill shows only the text before the arrow in a reaction name, so a name of the form
        // "X + Y → Z" becomes "X + Y".
        for (int i = 0; i < names.Length; i++) names[i] = AcRxs[i].n.Split('→')[0].Trim();
        // The picked pill index goes to `AcLoad`, so pill order must match the order of `AcRxs`.
        _acRxPills = Choices(p, "বিক্রিয়া বাছুন", names, 16, v => AcLoad(v), out _acRxBox);

        // greenhouse lab
        _grInBox = VBox(p, 8, "CO2 Input");
        _grCText = SliderRow(_grInBox, "বাতাসে CO<sub>2</sub>", out _grCSlider, 200, 1000, Hex("ff922b"),
            v => GrSetPpm(v, 0));
        // Pill k passes `GrPpm[k]` together with `GrYears[k]`, so those arrays are read in
        // parallel, while the slider and the ±100 buttons pass year 0.
        _grYearPills = PillFlow(_grInBox, "Years", GrYears.Length, 1, 16, k => GrSetPpm(GrPpm[k], GrYears[k]));
        // Labels come from `GrYearName` by the same index, so it needs at least `GrYears.Length`
        // entries.
        for (int i = 0; i < GrYears.Length; i++) SetPillText(_grYearPills[i], GrYearName[i]);

        _agAsk = MakeAsk(p, "Ask Card", 3, v => AgPick(v));
        NoteCard(p, out _agMsg);
        Pause(p);
        _acFF = ActionButton("১০ বছর এগোন", () => {
            AcStep(10);
            // The cloud offset is turned by the land's current rotation before it is added to
            // `AcOff`, so the burst stays on the cloud however the scene is turned.
            Burst(AcOff + _acLand.localRotation * AcCloud, Color.white, 10, 1.5f, .15f, .4f);
            AgUI();
        });
        _acCleanBtn = ActionButton("বিশুদ্ধ জ্বালানি: বন্ধ", () => { _acClean = !_acClean; AgUI(); });
        // Reset turns clean fuel off and puts the year back to 0, lake pH back to 7 and tree
        // health back to 1, then sets smoke to 20.
        _acReset = ActionButton("শুরু", () => { _acClean = false; _acYr = 0; _acLph = 7; _acTree = 1; AcSetE(20); });
        _acPlay = ActionButton("বিক্রিয়া ঘটান", AcPlay);
        // Each press moves CO2 by 100 ppm from the current value, so 400 ppm becomes 300 ppm.
        _grDown = ActionButton("CO<sub>2</sub> কমান", () => GrSetPpm(_grPpm - 100, 0));
        _grUp = ActionButton("CO<sub>2</sub> বাড়ান", () => GrSetPpm(_grPpm + 100, 0));
        _grNoneBtn = ActionButton("কোনো গ্রিনহাউস গ্যাস নেই", GrToggleNone);

        // The check, dock and panel lambdas read fields each time they run. Question 0 passes once
        // lake pH drops below 5; below 80 % smoke it points at the smoke box, and at 80 % or more
        // it docks the fast-forward button instead. Question 1 needs clean fuel on while smoke
        // stays at 50 or more.
        _acQ = NewFlow(_agAsk, _agMsg, "সব অনুমান যাচাই শেষ! \"বিক্রিয়াগুলো গড়ুন\" অংশে চারটি সমীকরণ নিজে ঘটিয়ে দেখুন।", AgUI,
            new Qs { // 0
                q = "ধোঁয়া অনেক বাড়িয়ে (৮০%-এর বেশি) অনেক বছর চললে হ্রদের মাছের কী হবে?",
                o = new[] { "মারা যাবে", "বাড়বে", "কিছুই হবে না" }, c = 0, how = "ধোঁয়া ৮০%-এর ওপরে নিন, তারপর \"১০ বছর এগোন\" কয়েকবার চাপুন।",
                chk = () => _acLph < 5,
                dock = () => _acE >= 80 ? new[] { _acFF } : null,
                panel = () => _acE >= 80 ? null : new RectTransform[] { _acEBox },
                ex = "এসিড বৃষ্টি বছরের পর বছর হ্রদে পড়ে পানি অম্লীয় করে দিয়েছে। pH ৫-এর নিচে অনেক মাছ আর জলজ প্রাণী টিকতে পারে না। গাছের পাতাও পুড়ে বাদামি হচ্ছে।" },
            new Qs { // 1
                q = "এখন \"বিশুদ্ধ জ্বালানি\" চালু করলে বৃষ্টির pH কোন দিকে যাবে?",
                o = new[] { "বাড়বে (কম অম্লীয়)", "কমবে (আরও অম্লীয়)", "বদলাবে না" }, c = 0, how = "ধোঁয়া বেশি রেখেই \"বিশুদ্ধ জ্বালানি\" চালু করুন।",
                chk = () => _acClean && _acE >= 50,
                dock = () => new[] { _acCleanBtn },
                ex = "বিশুদ্ধ জ্বালানিতে SO<sub>2</sub> আর NO<sub>2</sub> অনেক কমে যায়, তাই বৃষ্টির pH বাড়ে। কিন্তু ৫.৬-এর ওপরে ওঠে না, কারণ CO<sub>2</sub> পানিতে মিশে সবসময় সামান্য কার্বনিক এসিড বানায়। এবার \"১০ বছর এগোন\" চেপে দেখুন হ্রদ কত ধীরে সেরে ওঠে।" });

        // The first check reads `_grQ` itself, which is assigned by the time the check runs, and
        // it passes once the flow's `tA` goes past 5. The second check needs at least 700 ppm,
        // greenhouse gases present and `_grTd` within 0.3 of `GrTt()`, so at 750 ppm it still
        // waits while the temperature lags 0.5 behind. Its panel points at the fourth year pill.
        _grQ = NewFlow(_agAsk, _agMsg, "সব অনুমান যাচাই শেষ! বিভিন্ন সাল বেছে তাপমাত্রা আর বরফ তুলনা করুন।", AgUI,
            new Qs { // 0
                q = "CO<sub>2</sub> কোন রশ্মিটা আটকায়?",
                o = new[] { "সূর্য থেকে আসা আলো", "পৃথিবী থেকে ফিরে যাওয়া তাপ (অবলোহিত)", "দুটোই সমানভাবে" }, c = 1, how = "হলুদ আর লাল কণাগুলো কয়েক সেকেন্ড লক্ষ করুন: কোনটা বায়ুমণ্ডলে বাধা পায়?",
                chk = () => _grQ.tA > 5,
                ex = "CO<sub>2</sub> সূর্যের দৃশ্যমান আলো প্রায় আটকায় না, হলুদ কণাগুলো সোজা পৃথিবীতে পৌঁছায়। কিন্তু পৃথিবী থেকে ফেরা অবলোহিত (লাল) তাপ CO<sub>2</sub> অণু শুষে নেয়, কেঁপে ওঠে, আর আবার ছড়িয়ে দেয়; তার একটি অংশ পৃথিবীতে ফিরে আসে।" },
            new Qs { // 1
                q = "CO<sub>2</sub> বাড়িয়ে ২১০০ সালের মতো করলে মেরুর বরফের কী হবে?",
                o = new[] { "কমবে", "বাড়বে", "একই থাকবে" }, c = 0, how = "\"২১০০\" বোতাম চাপুন বা \"CO<sub>2</sub> বাড়ান\" কয়েকবার চাপুন, কয়েক সেকেন্ড অপেক্ষা করুন।",
                chk = () => _grPpm >= 700 && !_grNone && Mathf.Abs(_grTd - GrTt()) < .3f,
                dock = () => new[] { _grUp },
                panel = () => new[] { ChoiceAt(_grYearPills, 3) },
                ex = "বরফ কমছে। CO<sub>2</sub> যত বেশি, তত বেশি তাপ আটকে থাকে, গড় তাপমাত্রা বাড়ে, এটাই <b>বৈশ্বিক উষ্ণায়ন</b>। মেরুর বরফ গলে সমুদ্রের উচ্চতা বাড়ে, বাংলাদেশের মতো নিচু উপকূলের দেশে জমি ডোবে, লোনা পানি ঢোকে।" },
            new Qs { // 2
                q = "বায়ুমণ্ডলে একদম কোনো গ্রিনহাউস গ্যাস না থাকলে পৃথিবী কেমন হতো?",
                o = new[] { "অনেক ঠান্ডা, প্রায় −১৮°C", "এখনকার মতোই", "আরও গরম" }, c = 0, how = "\"কোনো গ্রিনহাউস গ্যাস নেই\" চাপুন।",
                chk = () => _grNone && _grTd < -10,
                dock = () => new[] { _grNoneBtn },
                ex = "প্রায় −১৮°C, পুরো পৃথিবী বরফে ঢাকা! তাই গ্রিনহাউস প্রভাব নিজে খারাপ নয়, এটাই পৃথিবীকে বাসযোগ্য (গড়ে প্রায় ১৫°C) রাখে। সমস্যা হলো জীবাশ্ম জ্বালানি পুড়িয়ে আমরা CO<sub>2</sub> মাত্রার চেয়ে বেশি বাড়িয়ে ফেলছি।" });
        // Slot 3 is this part's index, the same one used for `UseContent.PartTags` and `_panes`.
        _ctrlRoots[3] = p.gameObject;
    }

    /// <summary>
    /// Builds the info pane in three groups: acid rain with meters, the four reactions, and
    /// greenhouse with meters and numbers, plus a smog block.
    /// </summary>
    void BuildAgInfo(Transform content) {
        var p = VBox(content, 12, "Air Info");
        InfoHeader(p, "৮.২.৪ · ৮.২.৫ · পরিবেশ", UseContent.PartTags[3], "এসিড বৃষ্টি ও গ্রিনহাউস প্রভাব");

        // acid rain: city, cloud and lake
        _acLandInfo = VBox(p, 12, "Land Blocks");
        var land = InfoBlock(_acLandInfo, "Intro");
        InfoText(land, "জ্বালানি পোড়ালে CO<sub>2</sub>, <b>SO<sub>2</sub></b> আর <b>NO<sub>2</sub></b> বাতাসে যায়। এগুলো মেঘের পানির সাথে বিক্রিয়া করে এসিড বানায়, সেই বৃষ্টিই <b>এসিড বৃষ্টি</b>। গাছপালা মরে যায়, হ্রদের পানি অম্লীয় হয়ে মাছ বাঁচতে পারে না।", 18, CInk, "Body");
        var landMeters = Block(_acLandInfo, "Meters", "মাপুন");
        // The list is cleared first so that a rebuild does not leave stale meters ahead of the new
        // ones.
        _acMeters.Clear();
        // Meter positions are fixed: 0 rain pH, 1 lake pH, 2 fish, 3 green trees.
        _acMeters.Add(MakeMeter(landMeters, "বৃষ্টির pH", Hex("40c057")));
        _acMeters.Add(MakeMeter(landMeters, "হ্রদের pH", Hex("40c057")));
        _acMeters.Add(MakeMeter(landMeters, "মাছ", Hex("5fd394")));
        _acMeters.Add(MakeMeter(landMeters, "সবুজ গাছ", Hex("5fd394")));
        InfoText(landMeters, "বাতাসের CO<sub>2</sub> মিশে বিশুদ্ধ বৃষ্টির pH-ও প্রায় ৫.৬। এর চেয়ে কম হলে তাকে এসিড বৃষ্টি বলা হয়। pH ৫-এর নিচে অনেক মাছ বাঁচে না।", 15, CMuted, "Note");

        // the four reactions
        _acRxInfo = VBox(p, 12, "Reaction Blocks");
        var rxIntro = InfoBlock(_acRxInfo, "Intro");
        InfoText(rxIntro, "বইয়ের চারটি বিক্রিয়া। প্রতিটিতে আগে অনুমান করুন কোন এসিড তৈরি হবে, তারপর অণুগুলো ভেঙে-জুড়ে যেতে দেখুন।", 18, CInk, "Body");
        // The equation line and the reaction list below both start with empty text.
        _acEq = InfoText(rxIntro, "", 20, CGold, "Equation");
        var rx = Block(_acRxInfo, "List", "চারটি বিক্রিয়া");
        _acList = InfoText(rx, "", 17, CMuted, "List");

        // The smog block is added straight to the panel, not inside the acid-rain or greenhouse
        // groups.
        _acSmog = Block(p, "Smog", "ফটোকেমিক্যাল ধোঁয়া (Photochemical smog)");
        InfoText(_acSmog, "গাড়ির ধোঁয়ায় CO, নাইট্রোজেনের অক্সাইড আর না-পোড়া জ্বালানি (যেমন মিথেন) থাকে। <b>সূর্যের আলোয়</b> এরা নিজেদের মধ্যে বিক্রিয়া করে বিষাক্ত ধোঁয়াশা তৈরি করে, যা শ্বাসের জন্য ক্ষতিকর।", 17, CInk, "Body");

        // greenhouse effect
        _grInfo = VBox(p, 12, "Greenhouse Blocks");
        var grIntro = InfoBlock(_grInfo, "Intro");
        InfoText(grIntro, "সূর্যের <b>আলো</b> বায়ুমণ্ডল ভেদ করে পৃথিবীকে গরম করে। গরম পৃথিবী সেই তাপ <b>অবলোহিত রশ্মি</b> হয়ে মহাকাশে ফেরত পাঠায়। CO<sub>2</sub>-এর মতো <b>গ্রিনহাউস গ্যাস</b> এই ফেরত-যাওয়া তাপের একটি অংশ শুষে নিয়ে আবার পৃথিবীর দিকে পাঠায়। এই হলো <b>গ্রিনহাউস প্রভাব</b>।", 18, CInk, "Body");
        var grMeters = Block(_grInfo, "Meters", "মাপুন");
        // Cleared for the same reason, and the positions become 0 mean temperature, 1 trapped
        // heat, 2 polar ice.
        _grMeters.Clear();
        _grMeters.Add(MakeMeter(grMeters, "পৃথিবীর গড় তাপ", Hex("ff6b6b")));
        _grMeters.Add(MakeMeter(grMeters, "আটকে পড়া তাপ", Hex("ff922b")));
        _grMeters.Add(MakeMeter(grMeters, "মেরুর বরফ", Hex("d0ebff")));
        InfoText(grMeters, "সরল মডেল, শুধু ধারণা দেওয়ার জন্য। আসল জলবায়ুতে পানির বাষ্প, মিথেন, সাগর আর মেঘও ভূমিকা রাখে।", 15, CMuted, "Note");
        var nums = Block(_grInfo, "Numbers", "সংখ্যায় দেখুন");
        InfoText(nums, "বইয়ে আছে প্রতি বছর জীবাশ্ম জ্বালানি পুড়িয়ে <b>২১.৩ বিলিয়ন টন</b> CO<sub>2</sub> তৈরি হয়। এটি পুরোনো হিসাব; সাম্প্রতিক হিসাবে (২০২৫) এটি প্রায় <b>৩৮ বিলিয়ন টন</b>, আর বাতাসে CO<sub>2</sub> প্রায় <b>৪২৬ ppm</b>, যা ১৮০০ সালে ছিল প্রায় ২৮০ ppm।\n\nউষ্ণতায় মেরুর বরফ গলে সমুদ্রের উচ্চতা বাড়ছে। বাংলাদেশের উপকূলের নিচু এলাকা এতে সবচেয়ে ঝুঁকিতে।", 17, CInk, "Body");

        // Uses the same slot 3 as the controls root.
        _panes[3] = p.gameObject;
    }
}
}
