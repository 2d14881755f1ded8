using System;
using System.Collections.Generic;

using Zaltelio.Taxi.Data.Addresses;
using Zaltelio.UI.Controls;
using static Zaltelio.UI.Controls.ListView;
using static Zaltelio.UI.Drawing.Painting;

namespace Zaltelio.UI.Application.Input
{
  /// <summary>
  /// Implementation of <see cref="BaseLookupScreen"/> that shows a search string,
  /// an address lookup list, and buttons for address search and clear buttons. The
  /// address lookup list to select matching address from user-entered search strings.
  /// </summary>
  class AddressLookupScreen : BaseLookupScreen
  {
    /// <summary>street name selected by the user</summary>
    public string SelectedStreet { get { return iSelectedStreet; } }
    /// <summary>street name selected by the user</summary>
    private string iSelectedStreet = string.Empty;
    /// <summary>address local area selected by the user</summary>
    private string iSelectedLocalArea = string.Empty;
    /// <summary>greater area selected by the user</summary>
    private string iSelectedGreaterArea = string.Empty;
    /// <summary>Prompt for user input</summary>
    private string iPrompt = string.Empty;
    /// <summary>Address currently selected by the user</summary>
    private string iCurrentAddress = string.Empty;
    /// <summary>
    /// Initialises a new instance of the <see cref="AddressLookupScreen"/> class
    /// </summary>
    public AddressLookupScreen()
      : base("AddressLookupScreen", "WindowHierarchy.AddressLookup")
    {
      // The list and this screen share the LookupAddresses collection, so every UpdateList call
      // below changes what the list shows.
      iLookupList.Header.Columns.Add("AddressLookupList.Address",
        100, Zaltelio.UI.Drawing.Painting.Alignment.Left);
      iLookupList.SelectionChanged += new SelectionChangedDelegate(AddressLookupListSelectionChanged);
      iLookupList.DataSource = Taxi.Data.TaxiDataSource.Current.LookupAddresses;
      Taxi.Data.TaxiDataSource.Current.LookupAddresses.RegisterInterface(iLookupList);
    }

    /// <summary>
    /// Method called when the screen should be made visible
    /// </summary>
    public override void OnEnterScreen()
    {
      // Clear calls Reset before the page size is set. The Search below then reloads the list
      // after the page size matches the rows the list can show in full.
      Clear();
      // Each page from PageUp and PageDown is one screenful of fully visible rows.
      Taxi.Data.Addresses.AddressSearcher.Instance.PageSize = iLookupList.FullVisibleRowCount;
      Search();
    }

    /// <summary>
    /// Method called when the screen is the top screen in the window hierarchy
    /// </summary>
    public override void OnBroughtToFront()
    {
      UpdateTitle();
    }

    /// <summary>
    /// Combination of the two individual selected parts of an address.
    /// The local and greater area.
    /// </summary>
    private string SelectedArea
    {
      get
      {
        // The greater area comes first, joined by a bare comma. For example, greater "Kent" and
        // local "Dover" give "Kent,Dover". With both parts empty the result is empty.
        if ((iSelectedLocalArea.Length > 0) && (iSelectedGreaterArea.Length > 0))
        {
          return iSelectedGreaterArea + "," + iSelectedLocalArea;
        }
        else if (iSelectedGreaterArea.Length > 0)
        {
          return iSelectedGreaterArea;
        }
        return iSelectedLocalArea;
      }
    }

    /// <summary>
    /// Searches the address table on the user entered string and determines whether
    /// we now have enough information for the address lookup
    /// </summary>
    protected override void Search()
    {
      IEnumerable<AddressLookupDataRow> lRows = Taxi.Data.Addresses.AddressSearcher.Instance.Search(iSearchString);
      // On a false result from UpdateList, one character is trimmed off the end of the search
      // string, which undoes the last keystroke. An empty string stays empty. The label is
      // refreshed only on success.
      if (!Zaltelio.Taxi.Data.TaxiDataSource.Current.LookupAddresses.UpdateList(lRows))
      {
        if (iSearchString.Length > 0)
        {
          iSearchString = iSearchString.Remove(iSearchString.Length - 1, 1);
        }
      }
      else
      { // We found matching addresses
        UpdateAddressLabel();
      }
    }

    /// <summary>
    /// Gets the selected item from the address lookup list
    /// </summary>
    /// <returns>Selected data row, null if no item is selected</returns>
    private AddressLookupDataRow GetSelectedItem()
    {
      return Taxi.Data.TaxiDataSource.Current.LookupAddresses.SelectedItem;
    }

    /// <summary>
    /// Gets the position of the selected item in the address lookup list
    /// </summary>
    /// <returns>Selected item position</returns>
    private int GetSelectedItemPos()
    {
      return Taxi.Data.TaxiDataSource.Current.LookupAddresses.SelectedItemPos;
    }

    /// <summary>
    /// Determines what has just been selected by the user and searches are perfomed using 
    /// different selection parameters (e.g. street name, area).
    /// </summary>
    /// <param name="aAddressLookupRow">user selected row in the address lookup list</param>
    private void SetSelectedText(Taxi.Data.Addresses.AddressLookupDataRow aAddressLookupRow)
    {
      // This reads the searcher's state after Confirm has moved it on, so the row names the step
      // just finished. For example, with StreetThenArea, the state LocalArea means the confirmed
      // row was a street. States without a case leave all selections unchanged. PostcodeThenStreet
      // has no case because Next takes the street from the postcode row.
      switch (Taxi.Data.Addresses.AddressSearcher.Instance.Order)
      {
        case Taxi.Data.Addresses.AddressSearcher.SelectionOrder.StreetThenArea:
          {
            switch (Taxi.Data.Addresses.AddressSearcher.Instance.CurrentState)
            {
              case Taxi.Data.Addresses.AddressSearcher.State.LocalArea:
                {
                  iSelectedStreet = aAddressLookupRow.Name;
                  break;
                }
              case Taxi.Data.Addresses.AddressSearcher.State.HouseRange:
                {
                  iSelectedLocalArea = aAddressLookupRow.Name;
                  break;
                }
            }
            break;
          }
        case Taxi.Data.Addresses.AddressSearcher.SelectionOrder.AreaThenStreet:
          {
            switch (Taxi.Data.Addresses.AddressSearcher.Instance.CurrentState)
            {
              case Taxi.Data.Addresses.AddressSearcher.State.Street:
                {
                  iSelectedLocalArea = aAddressLookupRow.Name;
                  break;
                }
              case Taxi.Data.Addresses.AddressSearcher.State.HouseRange:
                {
                  iSelectedStreet = aAddressLookupRow.Name;
                  break;
                }
            }
            break;
          }
        case Taxi.Data.Addresses.AddressSearcher.SelectionOrder.AreaOrPostcodeThenStreet:
          {
            switch (Taxi.Data.Addresses.AddressSearcher.Instance.CurrentState)
            {
              case Taxi.Data.Addresses.AddressSearcher.State.LocalArea:
                {
                  iSelectedGreaterArea = aAddressLookupRow.Name;
                  break;
                }
              case Taxi.Data.Addresses.AddressSearcher.State.Street:
                {
                  iSelectedLocalArea = aAddressLookupRow.Name;
                  break;
                }
              case Taxi.Data.Addresses.AddressSearcher.State.HouseRange:
                {
                  // At this step the row name holds both the street and the area, as "street
                  // [area]".
                  GetStreetAndArea(aAddressLookupRow.Name);
                  break;
                }
            }
            break;
          }
      }
      SetCurrentAddress();
    }

    /// <summary>
    /// Stores the street and area from the a string.
    /// </summary>
    /// <param name="aSearchResult">String containing the street and area information. Area
    /// portion is surrounded by "[]".</param>
    private void GetStreetAndArea(string aSearchResult)
    {
      // Example: "High St [Dover]" has length 15 and " [" at index 7. The street is Substring(0,
      // 7) = "High St", and the area is Substring(9, 15 - 7 - 2 - 1 = 5) = "Dover". The last
      // character is always dropped as the closing bracket. Without " [", the whole text is the
      // street and the local area keeps its old value.
      const string SearchStart = " [";
      int lCharIndex = aSearchResult.IndexOf(SearchStart);
      if (lCharIndex < 0)
      {
        iSelectedStreet = aSearchResult;
        return;
      }
      iSelectedStreet = aSearchResult.Substring(0, lCharIndex);
      // Take the area from the text (skip the search start chars and the closing
      // end char)
      iSelectedLocalArea = aSearchResult.Substring(lCharIndex + SearchStart.Length,
        aSearchResult.Length - lCharIndex - SearchStart.Length - 1);
    }

    /// <summary>
    /// Sets the text for the current address which indicates what the user has selected
    /// so far.
    /// </summary>
    private void SetCurrentAddress()
    {
      string lAddress = string.Empty;
      // Like SetSelectedText, this reads the state after the searcher has moved.
      // PostcodeThenStreet, and any state without a case, give an empty address, so the label
      // shows only the typed text.
      switch (Taxi.Data.Addresses.AddressSearcher.Instance.Order)
      {
        case Taxi.Data.Addresses.AddressSearcher.SelectionOrder.StreetThenArea:
          {
            switch (Taxi.Data.Addresses.AddressSearcher.Instance.CurrentState)
            {
              case Taxi.Data.Addresses.AddressSearcher.State.LocalArea:
                {
                  lAddress = iSelectedStreet;
                  break;
                }
              case Taxi.Data.Addresses.AddressSearcher.State.HouseRange:
                {
                  lAddress = CombineSelections(iSelectedStreet, SelectedArea);
                  break;
                }
            }
            break;
          }
        case Taxi.Data.Addresses.AddressSearcher.SelectionOrder.AreaThenStreet:
          {
            switch (Taxi.Data.Addresses.AddressSearcher.Instance.CurrentState)
            {
              case Taxi.Data.Addresses.AddressSearcher.State.Street:
                {
                  lAddress = SelectedArea;
                  break;
                }
              case Taxi.Data.Addresses.AddressSearcher.State.HouseRange:
                {
                  lAddress = CombineSelections(SelectedArea, iSelectedStreet);
                  break;
                }
            }
            break;
          }
        case Taxi.Data.Addresses.AddressSearcher.SelectionOrder.AreaOrPostcodeThenStreet:
          {
            switch (Taxi.Data.Addresses.AddressSearcher.Instance.CurrentState)
            {
              case Taxi.Data.Addresses.AddressSearcher.State.Street:
              case Taxi.Data.Addresses.AddressSearcher.State.LocalArea:
                {
                  lAddress = SelectedArea;
                  break;
                }
              case Taxi.Data.Addresses.AddressSearcher.State.HouseRange:
                {
                  lAddress = CombineSelections(SelectedArea, iSelectedStreet);
                  break;
                }
            }
            break;
          }
        case Taxi.Data.Addresses.AddressSearcher.SelectionOrder.PostcodeThenStreet:
          {
            lAddress = string.Empty;
            break;
          }
      }
      UpdateCurrentAddressString(lAddress);
    }

    /// <summary>
    /// Appends the second string onto the first with a suitable delimter
    /// </summary>
    /// <param name="aFirst">First string</param>
    /// <param name="aSecond">Second string</param>
    /// <returns>The combined string</returns>
    private string CombineSelections(string aFirst, string aSecond)
    {
      // On a narrow screen only the later selection is shown. For example, "High St" and "Dover"
      // give "High St, Dover" when wide and "Dover" when narrow.
      if (iNarrowScreen)
      {
        return aSecond;
      }
      else
      {
        return string.Format("{0}, {1}", aFirst, aSecond);
      }
    }

    /// <summary>
    /// Sets the prompt for entering user data, something along the lines of
    /// 'Enter: Street'
    /// </summary>
    private void SetPrompt()
    {
      // The prompt follows the searcher's current state, so every caller runs this after Back,
      // Confirm or Reset. States without a case clear the prompt.
      switch (Taxi.Data.Addresses.AddressSearcher.Instance.CurrentState)
      {
        case Taxi.Data.Addresses.AddressSearcher.State.GreaterArea:
          {
            iPrompt = Zaltelio.Locales.Locale.Current.Translations["AddressScreen.EnterGreaterArea"];
            break;
          }
        case Taxi.Data.Addresses.AddressSearcher.State.LocalArea:
          {
            iPrompt = Zaltelio.Locales.Locale.Current.Translations["AddressScreen.EnterGreaterArea"];
            break;
          }
        case Taxi.Data.Addresses.AddressSearcher.State.Street:
          {
            iPrompt = Zaltelio.Locales.Locale.Current.Translations["AddressScreen.EnterStreet"];
            break;
          }
        case Taxi.Data.Addresses.AddressSearcher.State.HouseRange:
          {
            iPrompt = Zaltelio.Locales.Locale.Current.Translations["AddressScreen.EnterHouseNumber"];
            break;
          }
        case Taxi.Data.Addresses.AddressSearcher.State.PostcodeOnly:
        case Taxi.Data.Addresses.AddressSearcher.State.Postcode:
          {
            iPrompt = Zaltelio.Locales.Locale.Current.Translations["AddressScreen.EnterPostcode"];
            break;
          }
        default:
          {
            iPrompt = string.Empty;
            break;
          }
      }
      // If the screen is visible then update the title as well
      if (Visible)
      {
        // While hidden, the window title is left alone. OnBroughtToFront sets it when the screen
        // comes back.
        UpdateTitle();
      }

    }

    /// <summary>
    /// Updates the title with the newly entered text
    /// </summary>
    private void UpdateTitle()
    {
      // Title is a translation key. A narrow screen shows only the prompt in place of the title,
      // while a wide one shows "title: prompt". An empty prompt leaves the plain title.
      string lTitle = Zaltelio.Locales.Locale.Current.Translations[Title];
      if (iPrompt.Length > 0)
      {
        if (iNarrowScreen)
        {
          lTitle = iPrompt;
        }
        else
        {
          lTitle += ": " + iPrompt;
        }
      }
      Taxi.Data.TaxiDataSource.Current.WindowManager.SetWindowTitle(lTitle, false);
    }

    /// <summary>
    /// Updates the address searcher with the newly entered text
    /// </summary>
    /// <param name="aSearchString"></param>
    private void UpdateSearchString(string aSearchString)
    {
      iSearchString = aSearchString;
      UpdateAddressLabel();
    }

    /// <summary>
    /// Updates the current address string so far, the combination of what the user
    /// has selected so far.
    /// </summary>
    /// <param name="aAddress"></param>
    private void UpdateCurrentAddressString(string aAddress)
    {
      iCurrentAddress = aAddress;
      UpdateAddressLabel();
    }

    /// <summary>
    /// Updates the selection label with the combination of selection plus the newly entered
    /// text.
    /// </summary>
    private void UpdateAddressLabel()
    {
      // Example: address "Dover" and typed text "Hi" give "Dover, Hi". Either part alone is shown
      // without the comma, and both empty give an empty label.
      if (iCurrentAddress.Length == 0)
      {
        iSelectionLabel.Text = iSearchString;
      }
      else if (iSearchString.Length == 0)
      {
        iSelectionLabel.Text = iCurrentAddress;
      }
      else
      {
        iSelectionLabel.Text = iCurrentAddress + ", " + iSearchString;
      }
      iSelectionLabel.Invalidate();
    }

    /// <summary> 
    /// Back one step in the address entry process
    /// </summary>
    protected override void Back()
    {
      // SetPrompt must follow the searcher's Back so the prompt matches the restored step.
      IEnumerable<AddressLookupDataRow> lRows = Taxi.Data.Addresses.AddressSearcher.Instance.Back();
      SetPrompt();
      // We don't need to set the selected text in a particular state, next we'll just take
      // off some of the currently selected text. Hence manually deselect geographical area.
      // Similarly going back from house ranges
      if (Taxi.Data.Addresses.AddressSearcher.Instance.Order == Taxi.Data.Addresses.AddressSearcher.SelectionOrder.AreaOrPostcodeThenStreet)
      {
        if ((Taxi.Data.Addresses.AddressSearcher.Instance.CurrentState == Taxi.Data.Addresses.AddressSearcher.State.GreaterArea) ||
          (Taxi.Data.Addresses.AddressSearcher.Instance.CurrentState == Taxi.Data.Addresses.AddressSearcher.State.LocalArea))
        {
          iSelectedLocalArea = string.Empty;
        }
      }

      // If this state only contains one element then back out of this screen
      if (!Zaltelio.Taxi.Data.TaxiDataSource.Current.LookupAddresses.UpdateList(lRows))
      {
        base.Back();
      }
      else
      {
        // This restores the text typed at the step now current. SetCurrentAddress then rebuilds
        // the prefix from the restored state.
        UpdateSearchString(Zaltelio.Taxi.Data.Addresses.AddressSearcher.Instance.PreviouslyEnteredText);
        SetCurrentAddress();
      }
    }

    /// <summary>
    /// Confirm the selection, move forward one step in the address entry process
    /// </summary>
    protected override void Next()
    {
      // With nothing selected, Next does nothing.
      AddressLookupDataRow lAddressLookupRow = GetSelectedItem();
      if (lAddressLookupRow != null)
      {
        // This is read before UpdateList below replaces the rows the position refers to.
        int lSelectedPos = GetSelectedItemPos();
        if ((Taxi.Data.Addresses.AddressSearcher.Instance.Order == Taxi.Data.Addresses.AddressSearcher.SelectionOrder.PostcodeThenStreet) &&
          (Taxi.Data.Addresses.AddressSearcher.Instance.CurrentState == Taxi.Data.Addresses.AddressSearcher.State.PostcodeOnly))
        {
          // In this form the street is set in the search result
          lAddressLookupRow.GetStreetFromPostcode(ref iSelectedStreet);
        }
        IEnumerable<AddressLookupDataRow> lRows = Taxi.Data.Addresses.AddressSearcher.Instance.Confirm(
          lAddressLookupRow.Id, iSearchString, lSelectedPos);
        SetPrompt();
        // If UpdateList reports false, the selections and typed text stay as they were. The prompt
        // has already moved to the searcher's new state.
        if (Zaltelio.Taxi.Data.TaxiDataSource.Current.LookupAddresses.UpdateList(lRows))
        {
          // This must stay after Confirm, because SetSelectedText decides which field to fill from
          // the state Confirm produced.
          SetSelectedText(lAddressLookupRow);
          UpdateSearchString(string.Empty);
        }
      }
    }

    /// <summary> 
    /// Clear the entered text and reset the address lookup list 
    /// </summary>
    protected override void Clear()
    {
      IEnumerable<AddressLookupDataRow> lRows = Taxi.Data.Addresses.AddressSearcher.Instance.Reset();
      SetPrompt();
      Zaltelio.Taxi.Data.TaxiDataSource.Current.LookupAddresses.UpdateList(lRows);
      UpdateSearchString(string.Empty);
      iSelectedStreet = string.Empty;
      iSelectedLocalArea = string.Empty;
      iSelectedGreaterArea = string.Empty;
      UpdateCurrentAddressString(string.Empty);
    }

    /// <summary>
    /// Scroll the address lookup list up one page
    /// </summary>
    protected override void ScrollUp()
    {
      // Paging passes the typed text so each page stays filtered by it.
      IEnumerable<AddressLookupDataRow> lRows = Taxi.Data.Addresses.AddressSearcher.Instance.PageUp(iSearchString);
      Zaltelio.Taxi.Data.TaxiDataSource.Current.LookupAddresses.UpdateList(lRows);
    }


    /// <summary>
    /// Scroll the address lookup list down one page
    /// </summary>
    protected override void ScrollDown()
    {
      IEnumerable<AddressLookupDataRow> lRows = Taxi.Data.Addresses.AddressSearcher.Instance.PageDown(iSearchString);
      Zaltelio.Taxi.Data.TaxiDataSource.Current.LookupAddresses.UpdateList(lRows);
    }

    /// <summary>
    /// Method called when the address lookup list selection is changed
    /// </summary>
    void AddressLookupListSelectionChanged()
    {
      // This applies only at the house range step with auto selection on. A selection change there
      // drops the typed text, so the label shows just the address chosen so far.
      if (Taxi.Data.Addresses.AddressSearcher.Instance.HouseRangeAutoSelection &&
          Taxi.Data.Addresses.AddressSearcher.Instance.CurrentState == Taxi.Data.Addresses.AddressSearcher.State.HouseRange)
      {
        UpdateSearchString(string.Empty);
      }
    }
  }
}
