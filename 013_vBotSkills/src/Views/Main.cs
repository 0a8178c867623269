/*
 * Lays out a settings group, routes event-manager notifications to handlers that update lists and
 * combos on the UI thread, and saves and restores checkbox, text box and radio states through
 * PlayerConfig. Handlers called from another thread re-post themselves through Invoke before
 * touching any control. Layout sizes and config defaults are looked up in ArrayData by index, and
 * texts and config keys in StringResources. LoadSettings fills controls from stored values, using
 * each control's current state as the fallback. SaveSettings writes control states back, and the
 * change handlers call it only while IsBusy is true.
 */
using System.Linq;
using vBot.Core;
using vBot.Core.Components;
using vBot.Core.Event;
using vBot.Core.Objects;
using vBot.Core.Objects.Skill;

namespace vBot.Skills.Views;

public partial class Main : Core.Controls.DoubleBufferedControl
{
    /// <summary>
    /// Stacks the ModeGroup's children in one column by moving a running Y offset down after each
    /// row. It returns early before ModeGroup exists. Any exception is swallowed, so a failure
    /// partway through leaves the earlier rows placed and the later ones untouched.
    /// </summary>
    private void LayoutControls()
    {
        try
        {
            if( ModeGroup == null ) { return; }

            int minWidth = ArrayData.GetInt32( 26 );
            System.Drawing.Size groupSize = ModeGroup.ClientSize;
            // The content width is the client width less a margin entry, but never below a minimum
            // entry. For instance, if those entries held 200 and 20, a 300-wide group gives 280
            // and a 150-wide group gives 200.
            int contentWidth = System.Math.Max( minWidth, groupSize.Width - ArrayData.GetInt32( 27 ) );
            int labelWidth = contentWidth;
            // Width left for a label or checkbox that shares its row with a right-hand text box:
            // content width minus the box width and a gap, with a floor taken from another entry.
            int checkWidth = System.Math.Max( ArrayData.GetInt32( 8 ), contentWidth - ArrayData.GetInt32( 28 ) - ArrayData.GetInt32( 29 ) );
            // Right-aligns the text boxes: left inset plus content width minus box width, so a
            // box's right edge lines up with the full-width rows.
            int boxX = ArrayData.GetInt32( 30 ) + contentWidth - ArrayData.GetInt32( 28 );
            int labelY = ArrayData.GetInt32( 31 );

            ModeGroup.Padding = new System.Windows.Forms.Padding( ArrayData.GetInt32( 25 ), ArrayData.GetInt32( 32 ), ArrayData.GetInt32( 25 ), ArrayData.GetInt32( 25 ) );

            SortLabel.AutoSize = false;
            SortLabel.Text = StringResources.GetString( 24359 );
            SortLabel.SetBounds( ArrayData.GetInt32( 30 ), labelY, labelWidth, ArrayData.GetInt32( 30 ) );
            labelY += ArrayData.GetInt32( 32 );

            // The anchor comes from an integer table entry cast to AnchorStyles flags. The text
            // boxes further down use a different entry.
            SortCombo.Anchor = (System.Windows.Forms.AnchorStyles)ArrayData.GetInt32( 33 );
            SortCombo.SetBounds( ArrayData.GetInt32( 30 ), labelY, labelWidth, ArrayData.GetInt32( 18 ) );
            labelY += ArrayData.GetInt32( 34 );

            RepeatLabel.AutoSize = false;
            RepeatLabel.Text = StringResources.GetString( 24514 );
            RepeatLabel.SetBounds( ArrayData.GetInt32( 30 ), labelY, labelWidth, ArrayData.GetInt32( 30 ) );
            labelY += ArrayData.GetInt32( 32 );

            RepeatCombo.Anchor = (System.Windows.Forms.AnchorStyles)ArrayData.GetInt32( 33 );
            RepeatCombo.SetBounds( ArrayData.GetInt32( 30 ), labelY, labelWidth, ArrayData.GetInt32( 18 ) );
            labelY += ArrayData.GetInt32( 34 );

            EnableCheck.Text = StringResources.GetString( 19253 );
            EnableCheck.Anchor = (System.Windows.Forms.AnchorStyles)ArrayData.GetInt32( 33 );
            EnableCheck.SetBounds( ArrayData.GetInt32( 30 ), labelY, labelWidth, ArrayData.GetInt32( 23 ) );
            labelY += ArrayData.GetInt32( 35 );

            AutoCheck.Text = StringResources.GetString( 24347 );
            AutoCheck.Anchor = (System.Windows.Forms.AnchorStyles)ArrayData.GetInt32( 33 );
            AutoCheck.SetBounds( ArrayData.GetInt32( 30 ), labelY, labelWidth, ArrayData.GetInt32( 9 ) );
            labelY += ArrayData.GetInt32( 9 );

            // LimitLabel and LimitTextBox share one row. The label is pushed down by a small
            // offset to line up with the box, and labelY only advances after the box is placed.
            LimitLabel.AutoSize = false;
            LimitLabel.Text = StringResources.GetString( 24459 );
            LimitLabel.SetBounds( ArrayData.GetInt32( 30 ), labelY + ArrayData.GetInt32( 3 ), checkWidth, ArrayData.GetInt32( 30 ) );

            LimitTextBox.Anchor = (System.Windows.Forms.AnchorStyles)ArrayData.GetInt32( 36 );
            LimitTextBox.SetBounds( boxX, labelY, ArrayData.GetInt32( 28 ), ArrayData.GetInt32( 18 ) );
            labelY += ArrayData.GetInt32( 34 );

            // TimeoutCheck and TimeoutTextBox also share one row, using the same narrowed width
            // and right-aligned box position as the limit row.
            TimeoutCheck.Text = StringResources.GetString( 24575 );
            TimeoutCheck.Anchor = (System.Windows.Forms.AnchorStyles)ArrayData.GetInt32( 33 );
            TimeoutCheck.SetBounds( ArrayData.GetInt32( 30 ), labelY, checkWidth, ArrayData.GetInt32( 9 ) );

            TimeoutTextBox.Anchor = (System.Windows.Forms.AnchorStyles)ArrayData.GetInt32( 36 );
            TimeoutTextBox.SetBounds( boxX, labelY, ArrayData.GetInt32( 28 ), ArrayData.GetInt32( 18 ) );
            labelY += ArrayData.GetInt32( 9 );

            TimeoutLabel.AutoSize = false;
            TimeoutLabel.Text = StringResources.GetString( 22689 );
            TimeoutLabel.SetBounds( ArrayData.GetInt32( 30 ), labelY, labelWidth, ArrayData.GetInt32( 30 ) );
            labelY += ArrayData.GetInt32( 32 );

            TimeoutCombo.Anchor = (System.Windows.Forms.AnchorStyles)ArrayData.GetInt32( 33 );
            TimeoutCombo.SetBounds( ArrayData.GetInt32( 30 ), labelY, labelWidth, ArrayData.GetInt32( 18 ) );
        }
        catch { }
    }

    /// <summary>
    /// Registers each handler under an event name looked up in StringResources. Each delegate's
    /// type fixes the argument types that handler receives.
    /// </summary>
    private void SubscribeEvents()
    {
        EventManager.SubscribeEvent( StringResources.GetString( 24286 ), new System.Action( RefreshSkillLists ) );
        EventManager.SubscribeEvent( StringResources.GetString( 24226 ), new System.Action<SkillInfo>( UpdateSkillStatus ) );
        EventManager.SubscribeEvent( StringResources.GetString( 23907 ), new System.Action<SkillInfo, SkillInfo>( SwapSkills ) );
        EventManager.SubscribeEvent( StringResources.GetString( 24237 ), new System.Action<SkillInfo, SkillInfo>( SetSkillPair ) );
        EventManager.SubscribeEvent( StringResources.GetString( 24215 ), new System.Action<MasteryInfo>( SetMastery ) );
        EventManager.SubscribeEvent( StringResources.GetString( 24203 ), new System.Action<SkillInfo>( RemoveSkill ) );
        EventManager.SubscribeEvent( StringResources.GetString( 24241 ), new System.Action<SkillInfo>( RemoveMatchingItem ) );
        EventManager.SubscribeEvent( StringResources.GetString( 23811 ), new System.Action( AcceptPendingRequest ) );
        EventManager.SubscribeEvent( StringResources.GetString( 23825 ), new System.Action<uint, uint>( AddPerkItem ) );
        EventManager.SubscribeEvent( StringResources.GetString( 23922 ), new System.Action<uint, ItemPerk>( SelectPerk ) );
        EventManager.SubscribeEvent( StringResources.GetString( 24305 ), new System.Action( ReloadSkills ) );
        EventManager.SubscribeEvent( StringResources.GetString( 23901 ), new System.Action( ApplyLevelRange ) );
    }

    /// <summary>
    /// Runs on the UI thread by re-invoking itself when needed. It refills both combos, then
    /// re-applies their selections, using index 0 when a combo has no selection (SelectedIndex -1).
    /// Errors are logged with their message rather than thrown back to the publisher.
    /// </summary>
    private void ApplyLevelRange()
    {
        if( InvokeRequired )
        {
            this.Invoke( new System.Action( ApplyLevelRange ) );
            return;
        }

        try
        {
            FillSearchCombo();
            FillHeightCombo();
            int searchIndex = SearchCombo.SelectedIndex < 0 ? 0 : SearchCombo.SelectedIndex;
            ApplySearchIndex( searchIndex );
            int heightIndex = HeightComboBox.SelectedIndex < 0 ? 0 : HeightComboBox.SelectedIndex;
            ApplyHeightIndex( heightIndex );
        }
        catch( System.Exception exception )
        {
            GlobalMethods.Write( StringResources.GetString( 24008 ) + exception.Message );
        }
    }

    /// <summary>
    /// Does nothing until Game.Ready is true. Exceptions from the refresh are logged and swallowed.
    /// </summary>
    private void TryRefresh( byte unused )
    {
        try
        {
            if( !Game.Ready ) { return; }
            SkillManager.Refresh();
        }
        catch( System.Exception ex )
        {
            GlobalMethods.Write( StringResources.GetString( 24047 ) + ex.Message );
        }
    }

    /// <summary>
    /// Writes a debug line both when it marshals to the UI thread and when it runs there, then
    /// reloads the skills and logs any failure.
    /// </summary>
    private void ReloadSkills()
    {
        if( InvokeRequired )
        {
            GlobalMethods.Debug( StringResources.GetString( 21487 ) );
            this.Invoke( new System.Action( ReloadSkills ) );
            return;
        }

        try
        {
            GlobalMethods.Debug( StringResources.GetString( 22482 ) );
            LoadSkills();
        }
        catch( System.Exception ex )
        {
            GlobalMethods.Write( StringResources.GetString( 22452 ) + ex.Message );
        }
    }

    /// <summary>
    /// Ignores events for other characters and null perks. It removes the first LogList entry whose
    /// tagged perk has the same ItemReader type as the incoming one, so only one entry goes even
    /// when several match.
    /// </summary>
    private void SelectPerk( uint player, ItemPerk itemPerk )
    {
        if( InvokeRequired )
        {
            this.Invoke( new System.Action<uint, ItemPerk>( SelectPerk ), player, itemPerk );
            return;
        }

        if( player != Player.GetCharacterId( Game.GetLocalPlayer() ) || itemPerk == null ) { return; }

        for( int i = 0; i < LogList.Items.Count; i++ )
        {
            System.Windows.Forms.ListViewItem listViewItem = LogList.Items[i];
            // Entries whose Tag is null or not an ItemPerk are skipped.
            if( listViewItem?.Tag is not ItemPerk perk ) { continue; }
            if( ItemReader.GetType( perk ) != ItemReader.GetType( itemPerk ) ) { continue; }

            listViewItem.Remove();
            return;
        }
    }

    /// <summary>
    /// Accepts events for the local character only. It looks the id up in the perk config for that
    /// character's vocation and adds a row showing the definition's real name.
    /// </summary>
    private void AddPerkItem( uint player, uint itemPerkId )
    {
        if( InvokeRequired )
        {
            this.Invoke( new System.Action<uint, uint>( AddPerkItem ), player, itemPerkId );
            return;
        }

        if( player != Player.GetCharacterId( Game.GetLocalPlayer() ) ) { return; }

        ItemPerk itemPerk = Manager.ItemPerk.GetConfig( Player.GetVocation( Game.GetLocalPlayer() ) ).GetPerk( itemPerkId );
        System.Windows.Forms.ListViewItem listViewItem = new System.Windows.Forms.ListViewItem();
        vBot.Core.Client.ReferenceObjects.RefObjItem definition = itemPerk.GetDefinition();
        // With no definition the row text is null. The Tag still holds the perk so SelectPerk can
        // match the row later.
        listViewItem.Text = definition != null ? definition.GetRealName( false ) : null;
        listViewItem.Tag = itemPerk;
        LogList.Items.Add( listViewItem );
        listViewItem.EnsureVisible();
    }

    /// <summary>
    /// Removes one stored key first and logs if anything was deleted. A value under an older key is
    /// moved to a newer key only when the newer key is absent, and the old key is then deleted.
    /// </summary>
    private void LoadSettings()
    {
        if( PlayerConfig.Delete( StringResources.GetString( 22175 ) ) )
        {
            GlobalMethods.Write( StringResources.GetString( 21875 ) );
        }

        if( !PlayerConfig.Exists( StringResources.GetString( 21812 ) ) && PlayerConfig.Exists( StringResources.GetString( 21971 ) ) )
        {
            PlayerConfig.Set<bool>( StringResources.GetString( 21812 ), PlayerConfig.Get<bool>( StringResources.GetString( 21971 ), true ) );
            PlayerConfig.Delete( StringResources.GetString( 21971 ) );
            GlobalMethods.Write( StringResources.GetString( 21964 ) );
        }

        string keyPrefix = StringResources.GetString( 21926 );

        // Checkbox keys are the prefix plus the control name, and the current Checked state is the
        // default. Renaming a control therefore loses its stored value.
        foreach( System.Windows.Forms.CheckBox checkBox in TopPanel.Controls.OfType<System.Windows.Forms.CheckBox>() )
        {
            checkBox.Checked = PlayerConfig.Get<bool>( keyPrefix + checkBox.Name, checkBox.Checked );
        }

        foreach( System.Windows.Forms.CheckBox checkBox in ActionGroup.Controls.OfType<System.Windows.Forms.CheckBox>() )
        {
            checkBox.Checked = PlayerConfig.Get<bool>( keyPrefix + checkBox.Name, checkBox.Checked );
        }

        foreach( System.Windows.Forms.CheckBox checkBox in ModeGroup.Controls.OfType<System.Windows.Forms.CheckBox>() )
        {
            checkBox.Checked = PlayerConfig.Get<bool>( keyPrefix + checkBox.Name, checkBox.Checked );
        }

        // The timeout is restored without range checks. The limit below is clamped to between 1
        // and a table entry.
        int timeout = PlayerConfig.Get<int>( keyPrefix + TimeoutTextBox.Name, ArrayData.GetInt32( 3 ) );
        TimeoutTextBox.Text = timeout.ToString();

        int limit = System.Math.Clamp( PlayerConfig.Get<int>( keyPrefix + LimitTextBox.Name, ArrayData.GetInt32( 10 ) ), 1, ArrayData.GetInt32( 37 ) );
        LimitTextBox.Text = limit.ToString();

        foreach( System.Windows.Forms.CheckBox checkBox in ScopeGroup.Controls.OfType<System.Windows.Forms.CheckBox>() )
        {
            checkBox.Checked = PlayerConfig.Get<bool>( keyPrefix + checkBox.Name, checkBox.Checked );
        }

        int mode = PlayerConfig.Get<int>( StringResources.GetString( 21564 ), 0 );
        // Two stored values taken from table entries are mapped back to mode 0 before the radios
        // are set.
        if( mode == ArrayData.GetInt32( 3 ) || mode == ArrayData.GetInt32( 12 ) )
        {
            mode = 0;
        }

        // If the stored mode matches none of the four values, every radio ends up unchecked.
        AllRadio.Checked = mode == 0;
        SelectedRadio.Checked = mode == 1;
        NoneRadio.Checked = mode == 2;
        CustomRadio.Checked = mode == ArrayData.GetInt32( 1 );

        foreach( System.Windows.Forms.CheckBox checkBox in DetailGroup.Controls.OfType<System.Windows.Forms.CheckBox>() )
        {
            checkBox.Checked = PlayerConfig.Get<bool>( keyPrefix + checkBox.Name, checkBox.Checked );
        }

        MuteCheck.Checked = PlayerConfig.Get<bool>( keyPrefix + MuteCheck.Name, MuteCheck.Checked );

        // The note count defaults to 2 and is clamped to between 1 and a table entry.
        int note = System.Math.Clamp( PlayerConfig.Get<int>( keyPrefix + NoteTextBox.Name, 2 ), 1, ArrayData.GetInt32( 29 ) );
        NoteTextBox.Text = note.ToString();
    }

    /// <summary>
    /// Text fields are saved only when they parse as integers. Non-numeric text leaves the
    /// previously stored value in place.
    /// </summary>
    private void SaveSettings()
    {
        string keyPrefix = StringResources.GetString( 27537 );

        foreach( System.Windows.Forms.CheckBox checkBox in TopPanel.Controls.OfType<System.Windows.Forms.CheckBox>() )
        {
            PlayerConfig.Set<bool>( keyPrefix + checkBox.Name, checkBox.Checked );
        }

        foreach( System.Windows.Forms.CheckBox checkBox in ActionGroup.Controls.OfType<System.Windows.Forms.CheckBox>() )
        {
            PlayerConfig.Set<bool>( keyPrefix + checkBox.Name, checkBox.Checked );
        }

        foreach( System.Windows.Forms.CheckBox checkBox in ModeGroup.Controls.OfType<System.Windows.Forms.CheckBox>() )
        {
            PlayerConfig.Set<bool>( keyPrefix + checkBox.Name, checkBox.Checked );
        }

        if( int.TryParse( TimeoutTextBox.Text, out int timeout ) )
        {
            PlayerConfig.Set<int>( keyPrefix + TimeoutTextBox.Name, timeout );
        }

        // Zero or negative limits are not saved. A limit above the table maximum is stored clamped
        // and written back into the box, so the box shows the value that was kept.
        if( int.TryParse( LimitTextBox.Text, out int limit ) && limit > 0 )
        {
            int clampedLimit = System.Math.Clamp( limit, 1, ArrayData.GetInt32( 37 ) );
            PlayerConfig.Set<int>( keyPrefix + LimitTextBox.Name, clampedLimit );
            if( clampedLimit != limit )
            {
                LimitTextBox.Text = clampedLimit.ToString();
            }
        }

        foreach( System.Windows.Forms.CheckBox checkBox in ScopeGroup.Controls.OfType<System.Windows.Forms.CheckBox>() )
        {
            PlayerConfig.Set<bool>( keyPrefix + checkBox.Name, checkBox.Checked );
        }

        // When several radios read as checked, Selected wins over None, None over Custom, and
        // anything else saves 0.
        int mode = SelectedRadio.Checked ? 1 : NoneRadio.Checked ? 2 : CustomRadio.Checked ? ArrayData.GetInt32( 1 ) : 0;
        PlayerConfig.Set<int>( StringResources.GetString( 27524 ), mode );

        foreach( System.Windows.Forms.CheckBox checkBox in DetailGroup.Controls.OfType<System.Windows.Forms.CheckBox>() )
        {
            PlayerConfig.Set<bool>( keyPrefix + checkBox.Name, checkBox.Checked );
        }

        PlayerConfig.Set<bool>( keyPrefix + MuteCheck.Name, MuteCheck.Checked );

        // Unlike the limit, there is no positive check here: typing 0 stores 1 and the box is
        // updated to show 1.
        if( int.TryParse( NoteTextBox.Text, out int note ) )
        {
            int clampedNote = System.Math.Clamp( note, 1, ArrayData.GetInt32( 29 ) );
            PlayerConfig.Set<int>( keyPrefix + NoteTextBox.Name, clampedNote );
            if( clampedNote != note )
            {
                NoteTextBox.Text = clampedNote.ToString();
            }
        }
    }

    /// <summary>
    /// Saves every setting, not just the changed one, and only while IsBusy is true. Changes made
    /// while it is false are not stored by this handler.
    /// </summary>
    private void OnSkillSettingChanged( object sender, System.EventArgs e )
    {
        if( IsBusy )
        {
            SaveSettings();
        }
    }

    /// <summary>
    /// Same IsBusy-gated save of all settings, wired to perk-related controls.
    /// </summary>
    private void OnPerkSettingChanged( object sender, System.EventArgs e )
    {
        if( IsBusy )
        {
            SaveSettings();
        }
    }

    /// <summary>
    /// Same IsBusy-gated save, wired to delay-related controls.
    /// </summary>
    private void OnDelaySettingChanged( object sender, System.EventArgs e )
    {
        if( IsBusy )
        {
            SaveSettings();
        }
    }

    /// <summary>
    /// Same IsBusy-gated save, wired to mode controls.
    /// </summary>
    private void OnModeSettingChanged( object sender, System.EventArgs e )
    {
        if( IsBusy )
        {
            SaveSettings();
        }
    }

    /// <summary>
    /// Same IsBusy-gated save, wired to threshold controls.
    /// </summary>
    private void OnThresholdChanged( object sender, System.EventArgs e )
    {
        if( IsBusy )
        {
            SaveSettings();
        }
    }

    /// <summary>
    /// Same IsBusy-gated save, wired to count controls.
    /// </summary>
    private void OnCountChanged( object sender, System.EventArgs e )
    {
        if( IsBusy )
        {
            SaveSettings();
        }
    }
}
