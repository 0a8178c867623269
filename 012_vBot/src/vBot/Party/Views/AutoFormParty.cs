using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using vBot.Core.Objects.Party;

namespace vBot.Party.Views;

/// <summary>
/// Party settings dialog. A purpose change is written to the current settings as soon as a button
/// is checked, not when OK is pressed.
/// </summary>
public class AutoFormParty : Form
{
    /// <summary>
    /// Set while Form_Shown loads the controls and reset in its finally block. While it is set,
    /// ShareType_CheckedChanged returns at once, so loading writes nothing back.
    /// </summary>
    private bool _reload;

    private IContainer components;

    private Button buttonOk;

    private Button buttonCancel;

    private GroupBox groupBoxPurpose;

    private RadioButton radioButtonArk;

    private RadioButton radioButtonRene;

    private RadioButton radioButtonExpHunting;

    private RadioButton radioButtonTraining;

    private GroupBox groupBoxLevelRange;

    private Label label1;

    private Label label2;

    private NumericUpDown numericUpDownMaxLevel;

    private NumericUpDown numericUpDownMinLevel;

    private GroupBox groupBoxLootSharing;

    private Label label4;

    private Label label3;

    private Label label5;

    private Label label6;

    private GroupBox groupBoxLootMembers;

    private TextBox textBoxLootMembers;

    public AutoFormParty()
    {
        ej.cdc(this);
        ControlAttacher.cde(this);
    }

    private string LootSharingToString(object value)
    {
        // A null value, a failed el check or a failed eq check on the result all fall back to the
        // same default text.
        if (value == null || !el.cdg())
        {
            return StringLookup.bum(38133);
        }

        string text = ep.cdo(em.cdi(), eo.cdm(StringLookup.bum(40175), (value != null) ? en.cdk(value) : null));
        if (!eq.cdq(text))
        {
            return text;
        }

        return StringLookup.bum(38133);
    }

    private bool SetLootMembersEnabled(string shareType)
    {
        if (eq.cdq(shareType))
        {
            return ValueLookup.bus(0) != 0;
        }

        foreach (RadioButton item in ChildControlsProvider.cds(groupBoxPurpose).OfType<RadioButton>())
        {
            if (ew.cec(shareType, ev.cea(this, eu.cdy(item)), (StringComparison)ValueLookup.bus(2)))
            {
                return ValueLookup.bus(0) != 0;
            }
        }

        return ValueLookup.bus(3) != 0;
    }

    private void Form_Shown(object sender, EventArgs e)
    {
        _reload = ValueLookup.bus(0) != 0;
        try
        {
            // Compares each button with "rbtn_" followed by the stored purpose as text, so the
            // buttons' identifiers must follow that pattern.
            RadioButton? obj = ChildControlsProvider.cds(groupBoxPurpose).OfType<RadioButton>()
                .FirstOrDefault((RadioButton x) => ii.cky(ih.ckw(x), eo.cdm("rbtn_", fi.cfa(ref fh.cey().beg).ToString())));
            if (obj != null)
            {
                ez.cei(obj, ValueLookup.bus(0) != 0);
            }

            // When this lookup finds an entry, Rene and Ark are enabled only for certain values of
            // the same fe result. Each one's checked state is then set again from its own state.
            if (fc.ceo(fb.cem(fa.cek()), (byte)ValueLookup.bus(4)) != null)
            {
                ControlEnabler.ceu(radioButtonRene, ((int)fe.ces(fd.ceq(fa.cek())) == ValueLookup.bus(0)) || ((int)fe.ces(fd.ceq(fa.cek())) == ValueLookup.bus(5)));
                ez.cei(radioButtonRene, fg.cew(radioButtonRene));
                ControlEnabler.ceu(radioButtonArk, (int)fe.ces(fd.ceq(fa.cek())) == ValueLookup.bus(6));
                ez.cei(radioButtonArk, fg.cew(radioButtonArk));
                ControlEnabler.ceu(radioButtonTraining, ValueLookup.bus(3) != 0);
                ControlEnabler.ceu(radioButtonExpHunting, ValueLookup.bus(3) != 0);
            }
            else if ((int)fi.cfa(ref fh.cey().beg) > ValueLookup.bus(0))
            {
                ez.cei(radioButtonTraining, ValueLookup.bus(0) != 0);
            }

            string[] separators = new string[ValueLookup.bus(0)];
            separators[ValueLookup.bus(3)] = fl.cfg();
            // The split text must give enough parts for both indexes below.
            string[] array = fm.cfi(en.cdk(fk.cfe(fj.cfc())), separators, (StringSplitOptions)ValueLookup.bus(0));
            fn.cfk(label5, array[ValueLookup.bus(3)]);
            fn.cfk(label4, array[ValueLookup.bus(0)]);
            fq.cfq(numericUpDownMaxLevel, fp.cfo(fo.cfm(ref fh.cey().beg)));
            fq.cfq(numericUpDownMinLevel, fp.cfo(fr.cfs(ref fh.cey().beg)));
            fn.cfk(textBoxLootMembers, fs.cfu(ref fh.cey().beg));
            RadioButton? radioButton = ChildControlsProvider.cds(groupBoxPurpose).OfType<RadioButton>().FirstOrDefault((RadioButton x) => ij.cla(x));
            if (radioButton != null)
            {
                // Stores the purpose of the checked button, computed as the number read from that
                // button minus an offset.
                fu.cfy(ref fh.cey().beg, (PartyPurpose)(byte)(ft.cfw(eu.cdy(radioButton)) - ValueLookup.bus(0)));
            }

            ControlAttacher.cde(this);
        }
        finally
        {
            _reload = ValueLookup.bus(3) != 0;
        }
    }

    private void OnOkClick(object sender, EventArgs e)
    {
        // Writes the members text and both level bounds. The purpose was already stored when its
        // button was checked.
        fw.cgc(ref fh.cey().beg, fv.cga(textBoxLootMembers));
        fz.cgi(ref fh.cey().beg, fy.cgg(fx.cge(numericUpDownMaxLevel)));
        ga.cgk(ref fh.cey().beg, fy.cgg(fx.cge(numericUpDownMinLevel)));
    }

    private void ShareType_CheckedChanged(object sender, EventArgs e)
    {
        RadioButton? radioButton = sender as RadioButton;
        // One switch raises CheckedChanged on two buttons. This filter keeps only one of those
        // events and drops any raised while loading.
        if (_reload || (radioButton != null ? (gb.cgm(radioButton) ? 1 : 0) == ValueLookup.bus(3) : ValueLookup.bus(0) != 0))
        {
            return;
        }

        PartyPurpose partyPurpose =
            (PartyPurpose)(byte)(ft.cfw((radioButton != null) ? gc.cgo(radioButton) : null) -
                                 ValueLookup.bus(0));
        if (partyPurpose == fi.cfa(ref fh.cey().beg))
        {
            return;
        }

        // Computed before the new purpose is stored, so the check still sees the old purpose.
        bool num = gd.cgq(this, fv.cga(textBoxLootMembers));
        fu.cfy(ref fh.cey().beg, partyPurpose);
        if (num)
        {
            fn.cfk(textBoxLootMembers, ev.cea(this, (radioButton != null) ? gc.cgo(radioButton) : null));
        }

        // Stores the members text whether or not it was replaced above.
        fw.cgc(ref fh.cey().beg, fv.cga(textBoxLootMembers));
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            DisposableReleaser.ceg(components);
        }

        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        buttonOk = gf.cgu();
        buttonCancel = gf.cgu();
        groupBoxPurpose = gg.cgw();
        radioButtonArk = gh.cgy();
        radioButtonRene = gh.cgy();
        radioButtonExpHunting = gh.cgy();
        radioButtonTraining = gh.cgy();
        groupBoxLevelRange = gg.cgw();
        label1 = gi.cha();
        label2 = gi.cha();
        numericUpDownMinLevel = gj.chc();
        numericUpDownMaxLevel = gj.chc();
        groupBoxLootMembers = gg.cgw();
        label4 = gi.cha();
        label3 = gi.cha();
        label5 = gi.cha();
        label6 = gi.cha();
        groupBoxLootSharing = gg.cgw();
        textBoxLootMembers = gk.che();
        gl.chg(groupBoxPurpose);
        gl.chg(groupBoxLevelRange);
        gl.chg(groupBoxLootMembers);
        gl.chg(groupBoxLootSharing);
        gm.chi(this);
        gn.chk(buttonOk, System.Windows.Forms.DialogResult.OK);
        go.chm(buttonOk, new System.Drawing.Point(12, 300));
        gp.cho(buttonOk, StringLookup.bum(40859));
        gq.chq(buttonOk, new System.Drawing.Size(84, 28));
        gr.chs(buttonOk, 0);
        fn.cfk(buttonOk, StringLookup.bum(40813));
        gs.chu(buttonOk, true);
        gt.chw(buttonOk, OnOkClick);
        gn.chk(buttonCancel, System.Windows.Forms.DialogResult.Cancel);
        go.chm(buttonCancel, new System.Drawing.Point(318, 300));
        gp.cho(buttonCancel, StringLookup.bum(40772));
        gq.chq(buttonCancel, new System.Drawing.Size(84, 28));
        gr.chs(buttonCancel, 1);
        fn.cfk(buttonCancel, StringLookup.bum(39658));
        gs.chu(buttonCancel, true);
        gv.cia(groupBoxPurpose, gu.chy());
        gw.cic(ChildControlsProvider.cds(groupBoxPurpose), radioButtonArk);
        gw.cic(ChildControlsProvider.cds(groupBoxPurpose), radioButtonRene);
        gw.cic(ChildControlsProvider.cds(groupBoxPurpose), radioButtonExpHunting);
        gw.cic(ChildControlsProvider.cds(groupBoxPurpose), radioButtonTraining);
        go.chm(groupBoxPurpose, new System.Drawing.Point(12, 12));
        gp.cho(groupBoxPurpose, StringLookup.bum(39649));
        gx.cie(groupBoxPurpose, new System.Windows.Forms.Padding(3, 10, 3, 3));
        gq.chq(groupBoxPurpose, new System.Drawing.Size(390, 66));
        gr.chs(groupBoxPurpose, 2);
        gy.cig(groupBoxPurpose, false);
        fn.cfk(groupBoxPurpose, StringLookup.bum(39669));
        ControlEnabler.ceu(radioButtonArk, false);
        go.chm(radioButtonArk, new System.Drawing.Point(284, 30));
        gz.cii(radioButtonArk, new System.Windows.Forms.Padding(0));
        gp.cho(radioButtonArk, StringLookup.bum(39629));
        gq.chq(radioButtonArk, new System.Drawing.Size(93, 20));
        gr.chs(radioButtonArk, 0);
        ha.cik(radioButtonArk, true);
        hb.cim(radioButtonArk, StringLookup.bum(39616));
        fn.cfk(radioButtonArk, StringLookup.bum(39618));
        hc.cio(radioButtonArk, ShareType_CheckedChanged);
        ControlEnabler.ceu(radioButtonRene, false);
        go.chm(radioButtonRene, new System.Drawing.Point(194, 30));
        gz.cii(radioButtonRene, new System.Windows.Forms.Padding(0));
        gp.cho(radioButtonRene, StringLookup.bum(39638));
        gq.chq(radioButtonRene, new System.Drawing.Size(95, 20));
        gr.chs(radioButtonRene, 0);
        ha.cik(radioButtonRene, true);
        hb.cim(radioButtonRene, StringLookup.bum(39593));
        fn.cfk(radioButtonRene, StringLookup.bum(39595));
        hc.cio(radioButtonRene, ShareType_CheckedChanged);
        go.chm(radioButtonExpHunting, new System.Drawing.Point(108, 30));
        gz.cii(radioButtonExpHunting, new System.Windows.Forms.Padding(0));
        gp.cho(radioButtonExpHunting, StringLookup.bum(39615));
        gq.chq(radioButtonExpHunting, new System.Drawing.Size(63, 20));
        gr.chs(radioButtonExpHunting, 0);
        ha.cik(radioButtonExpHunting, true);
        hb.cim(radioButtonExpHunting, StringLookup.bum(39602));
        fn.cfk(radioButtonExpHunting, StringLookup.bum(39564));
        hc.cio(radioButtonExpHunting, ShareType_CheckedChanged);
        go.chm(radioButtonTraining, new System.Drawing.Point(18, 30));
        gz.cii(radioButtonTraining, new System.Windows.Forms.Padding(0));
        gp.cho(radioButtonTraining, StringLookup.bum(39562));
        gq.chq(radioButtonTraining, new System.Drawing.Size(76, 20));
        gr.chs(radioButtonTraining, 0);
        ha.cik(radioButtonTraining, true);
        hb.cim(radioButtonTraining, StringLookup.bum(39583));
        fn.cfk(radioButtonTraining, StringLookup.bum(39577));
        hc.cio(radioButtonTraining, ShareType_CheckedChanged);
        gv.cia(groupBoxLevelRange, gu.chy());
        gw.cic(ChildControlsProvider.cds(groupBoxLevelRange), label1);
        gw.cic(ChildControlsProvider.cds(groupBoxLevelRange), label2);
        gw.cic(ChildControlsProvider.cds(groupBoxLevelRange), numericUpDownMinLevel);
        gw.cic(ChildControlsProvider.cds(groupBoxLevelRange), numericUpDownMaxLevel);
        go.chm(groupBoxLevelRange, new System.Drawing.Point(12, 84));
        gp.cho(groupBoxLevelRange, StringLookup.bum(39569));
        gx.cie(groupBoxLevelRange, new System.Windows.Forms.Padding(3, 10, 3, 3));
        gq.chq(groupBoxLevelRange, new System.Drawing.Size(390, 68));
        gr.chs(groupBoxLevelRange, 3);
        gy.cig(groupBoxLevelRange, false);
        fn.cfk(groupBoxLevelRange, StringLookup.bum(39531));
        hd.ciq(label1, true);
        hf.ciu(label1, he.cis(0, 0, 0));
        go.chm(label1, new System.Drawing.Point(172, 35));
        gp.cho(label1, StringLookup.bum(39551));
        gq.chq(label1, new System.Drawing.Size(33, 15));
        gr.chs(label1, 1);
        fn.cfk(label1, StringLookup.bum(39542));
        hd.ciq(label2, true);
        hf.ciu(label2, he.cis(0, 0, 0));
        go.chm(label2, new System.Drawing.Point(26, 35));
        gp.cho(label2, StringLookup.bum(39501));
        gq.chq(label2, new System.Drawing.Size(31, 15));
        gr.chs(label2, 1);
        fn.cfk(label2, StringLookup.bum(39492));
        gv.cia(numericUpDownMinLevel, he.cis(238, 238, 238));
        hh.ciy(numericUpDownMinLevel,
            hg.ciw(StringLookup.bum(39489), 9.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point));
        hf.ciu(numericUpDownMinLevel, he.cis(0, 0, 0));
        go.chm(numericUpDownMinLevel, new System.Drawing.Point(240, 32));
        hi.cja(numericUpDownMinLevel, new decimal(new int[] { 255, 0, 0, 0 }));
        hj.cjc(numericUpDownMinLevel, new decimal(new int[] { 1, 0, 0, 0 }));
        hk.cje(numericUpDownMinLevel, new System.Drawing.Size(80, 25));
        gp.cho(numericUpDownMinLevel, StringLookup.bum(39484));
        gq.chq(numericUpDownMinLevel, new System.Drawing.Size(96, 25));
        gr.chs(numericUpDownMinLevel, 0);
        fq.cfq(numericUpDownMinLevel, new decimal(new int[] { 1, 0, 0, 0 }));
        gv.cia(numericUpDownMaxLevel, he.cis(238, 238, 238));
        hh.ciy(numericUpDownMaxLevel,
            hg.ciw(StringLookup.bum(39489), 9.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point));
        hf.ciu(numericUpDownMaxLevel, he.cis(0, 0, 0));
        go.chm(numericUpDownMaxLevel, new System.Drawing.Point(78, 32));
        hi.cja(numericUpDownMaxLevel, new decimal(new int[] { 255, 0, 0, 0 }));
        hj.cjc(numericUpDownMaxLevel, new decimal(new int[] { 1, 0, 0, 0 }));
        hk.cje(numericUpDownMaxLevel, new System.Drawing.Size(80, 25));
        gp.cho(numericUpDownMaxLevel, StringLookup.bum(39909));
        gq.chq(numericUpDownMaxLevel, new System.Drawing.Size(96, 25));
        gr.chs(numericUpDownMaxLevel, 0);
        fq.cfq(numericUpDownMaxLevel, new decimal(new int[] { 140, 0, 0, 0 }));
        gv.cia(groupBoxLootMembers, gu.chy());
        gw.cic(ChildControlsProvider.cds(groupBoxLootMembers), label4);
        gw.cic(ChildControlsProvider.cds(groupBoxLootMembers), label3);
        gw.cic(ChildControlsProvider.cds(groupBoxLootMembers), label5);
        gw.cic(ChildControlsProvider.cds(groupBoxLootMembers), label6);
        go.chm(groupBoxLootMembers, new System.Drawing.Point(12, 158));
        gp.cho(groupBoxLootMembers, StringLookup.bum(39931));
        gx.cie(groupBoxLootMembers, new System.Windows.Forms.Padding(3, 10, 3, 3));
        gq.chq(groupBoxLootMembers, new System.Drawing.Size(390, 62));
        gr.chs(groupBoxLootMembers, 3);
        gy.cig(groupBoxLootMembers, false);
        fn.cfk(groupBoxLootMembers, StringLookup.bum(39885));
        hd.ciq(label4, true);
        hf.ciu(label4, he.cis(0, 0, 0));
        go.chm(label4, new System.Drawing.Point(228, 34));
        gp.cho(label4, StringLookup.bum(39872));
        gq.chq(label4, new System.Drawing.Size(92, 15));
        gr.chs(label4, 1);
        fn.cfk(label4, StringLookup.bum(39867));
        hd.ciq(label3, true);
        hh.ciy(label3, hg.ciw(StringLookup.bum(39489), 12f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point));
        hf.ciu(label3, he.cis(0, 0, 0));
        go.chm(label3, new System.Drawing.Point(203, 29));
        gp.cho(label3, StringLookup.bum(39819));
        gq.chq(label3, new System.Drawing.Size(19, 21));
        gr.chs(label3, 0);
        fn.cfk(label3, StringLookup.bum(39780));
        hd.ciq(label5, true);
        hf.ciu(label5, he.cis(0, 0, 0));
        go.chm(label5, new System.Drawing.Point(76, 34));
        gp.cho(label5, StringLookup.bum(39744));
        gq.chq(label5, new System.Drawing.Size(87, 15));
        gr.chs(label5, 1);
        fn.cfk(label5, StringLookup.bum(39729));
        hd.ciq(label6, true);
        hh.ciy(label6, hg.ciw(StringLookup.bum(39489), 12f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point));
        hf.ciu(label6, he.cis(0, 0, 0));
        go.chm(label6, new System.Drawing.Point(52, 29));
        gp.cho(label6, StringLookup.bum(39702));
        gq.chq(label6, new System.Drawing.Size(19, 21));
        gr.chs(label6, 0);
        fn.cfk(label6, StringLookup.bum(39780));
        gv.cia(groupBoxLootSharing, gu.chy());
        gw.cic(ChildControlsProvider.cds(groupBoxLootSharing), textBoxLootMembers);
        go.chm(groupBoxLootSharing, new System.Drawing.Point(12, 226));
        gp.cho(groupBoxLootSharing, StringLookup.bum(34018));
        gx.cie(groupBoxLootSharing, new System.Windows.Forms.Padding(3, 10, 3, 3));
        gq.chq(groupBoxLootSharing, new System.Drawing.Size(390, 64));
        gr.chs(groupBoxLootSharing, 3);
        gy.cig(groupBoxLootSharing, false);
        fn.cfk(groupBoxLootSharing, StringLookup.bum(34036));
        go.chm(textBoxLootMembers, new System.Drawing.Point(12, 30));
        hl.cjg(textBoxLootMembers, 32767);
        hm.cji(textBoxLootMembers, false);
        gp.cho(textBoxLootMembers, StringLookup.bum(33992));
        gq.chq(textBoxLootMembers, new System.Drawing.Size(366, 23));
        gr.chs(textBoxLootMembers, 0);
        hn.cjk(textBoxLootMembers, System.Windows.Forms.HorizontalAlignment.Left);
        ho.cjm(textBoxLootMembers, false);
        hp.cjo(this, buttonOk);
        hq.cjq(this, new System.Drawing.SizeF(7f, 15f));
        hr.cjs(this, System.Windows.Forms.AutoScaleMode.Font);
        gv.cia(this, he.cis(251, 251, 251));
        hs.cju(this, buttonCancel);
        ht.cjw(this, new System.Drawing.Size(414, 340));
        gw.cic(hu.cjy(this), groupBoxLootSharing);
        gw.cic(hu.cjy(this), groupBoxLootMembers);
        gw.cic(hu.cjy(this), groupBoxLevelRange);
        gw.cic(hu.cjy(this), groupBoxPurpose);
        gw.cic(hu.cjy(this), buttonCancel);
        gw.cic(hu.cjy(this), buttonOk);
        hh.ciy(this, hg.ciw(StringLookup.bum(39489), 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point));
        hv.cka(this, System.Windows.Forms.FormBorderStyle.FixedDialog);
        hw.ckc(this, false);
        hx.cke(this, false);
        hk.cje(this, new System.Drawing.Size(430, 379));
        hy.ckg(this, StringLookup.bum(33985));
        hz.cki(this, false);
        ia.ckk(this, System.Windows.Forms.FormStartPosition.CenterParent);
        fn.cfk(this, StringLookup.bum(34007));
        ib.ckm(this, Form_Shown);
        ic.cko(groupBoxPurpose, false);
        ic.cko(groupBoxLevelRange, false);
        id.ckq(groupBoxLevelRange);
        ic.cko(groupBoxLootMembers, false);
        id.ckq(groupBoxLootMembers);
        ic.cko(groupBoxLootSharing, false);
        ie.cks(this, false);
    }
}
