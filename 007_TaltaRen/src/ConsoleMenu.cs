/**************************************************************************************
 *
 *	Module Name:  ConsoleMenu
 *
 *	Functionality:
 *
 *	    Methods to Handle User Sub Menus
 *
 ***********************************************************************/
using TaltaRen;
using System;
using System.IO;
using System.Collections.Generic;
using NLog;
using System.Reflection;
using System.Security.Cryptography;

namespace TaltaRen
{
	/// <summary>
	/// Static console helpers that share one optional log stream. MenuHandler runs action menus.
	/// GetStringInput, GetMenuSelectionObjectAtIndex and GetMenuSelectionIndex collect a typed value
	/// or a list choice, and each of them confirms it through MessageWithSelectYesNoCancel. Every
	/// method catches its own exceptions, prints them and reports the outcome as a
	/// CommonReturnCode, so callers branch on the code instead of catching.
	/// </summary>
	public class ConsoleMenu
    {
        /// <summary>
        /// Name stem of the log file. It has no directory part, so the file is created relative to
        /// the process's current working directory.
        /// </summary>
        protected static string _filePathPartial = "menu_selection";
        /// <summary>
        /// Shared by every method through WriteLogLine. It stays null, and logging silently does
        /// nothing, until EnableLogging has been called.
        /// </summary>
        protected static FileStream _msoutLog = null;
        /// <summary>
        /// The input reader that MenuHandler puts on Console.In. It is made once and kept, so
        /// input that it has already buffered, such as piped lines, reaches later and nested menus.
        /// </summary>
        protected static StreamReader _msin = null;

        /// <summary>
        /// Signature of a menu action. It receives the objects array that was passed to
        /// MenuHandler, unchanged, and its return code becomes MenuHandler's current result.
        /// </summary>
        public delegate CommonReturnCode MenuMethodDelegate(object[] objects);

        /// <summary>
        /// Opens a new log file named from the stem and the current Unix time in seconds. The
        /// result looks like "menu_selection_&lt;seconds&gt;.log".
        /// </summary>
        public static void EnableLogging()
        {
            // The cast turns the local DateTime into a DateTimeOffset that carries the local
            // offset, so the seconds count is the same whatever the machine's time zone.
            long unixTime = ((DateTimeOffset)DateTime.Now).ToUnixTimeSeconds();
            // CreateNew throws an IOException if the file already exists, for example when this is
            // called twice within the same second. FileShare.Read lets other processes read the
            // log while it is open.
            _msoutLog = new FileStream(_filePathPartial + "_" + unixTime.ToString() + ".log", FileMode.CreateNew, FileAccess.ReadWrite, FileShare.Read);
        }

        /// <summary>
        /// Appends one timestamped line to the log. When logging has not been enabled, it does
        /// nothing.
        /// </summary>
        public static void WriteLogLine(string message)
        {
            if (_msoutLog != null)
            {
                // The timestamp is day-first with hundredths of a second and is followed directly
                // by the message, with no space. Lines end in a bare "\n" rather than the platform
                // newline.
                message = "[" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.ff") + "]" + message + "\n";

                var buffer = System.Text.Encoding.UTF8.GetBytes(message);
                _msoutLog.Write(buffer, 0, buffer.Length);
                // Flushing after every line puts each entry on disk straight away, so the log is
                // complete up to the last call even if the process ends abruptly.
                _msoutLog.Flush();
            }
        }

        /*****************************************************************
         *
         *  ConsoleMenu.MenuHandler
         *
         *     Method to handle a simple console menu with menu items handled as a delegate provided in a list
         *     along with the associated menu name
         *
         *     Note: an exit (or back) option is always printed as '0)'
         *
         *     list<KvP (string, MenuMethodDelegate)).Key   = Menu Item Name
         *                                           Value = Menu Item Action
         *
         *****************************************************************/
        public static CommonReturnCode MenuHandler(string menuTitle, string menuSubTitle, List < KeyValuePair<string, MenuMethodDelegate> > menuOptions, ConsoleMenuOptions options, object[] objects)
        {
            // Holds the code returned by the most recently invoked action. Choosing 0 returns
            // whatever it last held. For example, if the last action returned a failure code and
            // the user then exits, that failure code is what the caller gets; if no action ran,
            // the result is SUCCESS.
            CommonReturnCode ret = CommonReturnCode.SUCCESS;
            // The menu keeps redrawing while this is true. Only choosing 0 sets it false.
            bool bRunning = true;
            try
            {
                // The exception goes to the outer catch, so the caller gets INVALID_ARG back and
                // nothing is drawn.
                if (menuOptions == null)
                {
                    throw new CommonException("Menu options are invalid", CommonReturnCode.INVALID_ARG);
                }

                const int inputBufferSize = 8192;
                // Replaces Console.In with a reader over standard input that uses an 8192-byte
                // buffer, so Console.ReadLine can take lines longer than the default console
                // reader allows. It is built on the first call and reused by every later one.
                Console.SetIn(_msin = _msin ?? new StreamReader(Console.OpenStandardInput(inputBufferSize), Console.InputEncoding, false, inputBufferSize));

                WriteLogLine(Utilities.__FUNCTION__ + ": Entered Menu: " + menuTitle + " - " + menuSubTitle);

                while (bRunning)
                {
                    // With CLS the screen is cleared before every redraw, including the redraw
                    // after an action returns.
                    if(options.HasFlag(ConsoleMenuOptions.CLS))
                    {
                        Console.Clear();
                    }

                    if (!string.IsNullOrWhiteSpace(menuTitle))
                    {
                        Console.Write(menuTitle + "\n");
                    }

                    if (!string.IsNullOrWhiteSpace(menuSubTitle))
                    {
                        Console.Write("\n" + menuSubTitle + "\n\n");
                    }

                    int index = 0;
                    // Entries with a null or blank name, or a null action, are left out, and
                    // numbering runs on only across the printed entries, which shownOptions holds.
                    List<KeyValuePair<string, MenuMethodDelegate>> shownOptions = menuOptions.FindAll(kvp => !string.IsNullOrWhiteSpace(kvp.Key) && kvp.Value != null);
                    foreach (KeyValuePair<string, MenuMethodDelegate> kvp in menuOptions)
                    {
                        if ((kvp.Key != null) && (!string.IsNullOrWhiteSpace(kvp.Key)) && kvp.Value != null)
                        {
                            Console.WriteLine(string.Format("{0}) {1}", index + 1, kvp.Key));
                            ++index;
                        }
                    }

                    // IS_SUBMENU only changes the label of choice 0. In both cases 0 leaves this
                    // menu and returns to the caller.
                    if (options.HasFlag(ConsoleMenuOptions.IS_SUBMENU))
                    {
                        Console.WriteLine("0) Back\n");
                    }
                    else
                    {
                        Console.WriteLine("0) Exit\n");
                    }

                    // Get user input
                    Console.Write("Select Option: ");
                    // This inner try keeps bad input and failing actions inside the loop: the
                    // message is shown, the user presses a key and the menu is drawn again.
                    try
                    {
                        // Convert.ToInt32 returns 0 for a null string, so end of input counts as
                        // choosing exit. Empty or non-numeric text throws FormatException, and
                        // values outside the int range throw OverflowException; both are handled
                        // by the inner catch.
                        int response = Convert.ToInt32(Console.ReadLine());

                        // Validate that 0 has been provided to exit, or that the response is within the bounds
                        if ((response != 0) && ((response < 1) || (response > shownOptions.Count)))
                        {
                            throw new System.ApplicationException("Invalid menu option selected");
                        }

                        // continue goes back to the while test, which now fails, so the exit is
                        // logged and ret is returned.
                        if (response == 0)
                        {
                            bRunning = false;
                            continue;
                        }

                        /* 
                        * Note response being 0 has been caught above, hence we need to
                        * subtract 1 in the following function calls to match the user 
                        * selection to the correct place in the options list
                        *
                        * i.e. if the user selects 1, we wish to action index 0 of the list.
                        * */
                        WriteLogLine(string.Format("{0} : option {1} - {2} selected", Utilities.__FUNCTION__, response, shownOptions[response - 1].Key));

                        // The action runs synchronously. An exception it throws is caught by the
                        // inner catch, which leaves ret unchanged and shows the menu again.
                        ret = shownOptions[response - 1].Value.Invoke(objects);

                        WriteLogLine(Utilities.__FUNCTION__ + " : " + shownOptions[response - 1].Key + " completed. Result: " + ret.ToStringValue());

                        // With HAS_SUBMENU the result line and key pause are skipped, so when an
                        // action that ran its own menu returns, this menu is redrawn at once.
                        if (!options.HasFlag(ConsoleMenuOptions.HAS_SUBMENU))
                        {
                            Console.WriteLine(shownOptions[response - 1].Key + " completed. Result: " + ret.ToStringValue());
                            Console.WriteLine("Press any key to continue...");
                            Console.ReadKey();
                        }
                    }
                    catch (Exception exception)
                    {
                        // Handles format, range and action exceptions alike: it prints only the
                        // message and waits for a key.
                        Console.WriteLine(exception.Message);
                        Console.WriteLine("Press any key to continue...");
                        Console.ReadKey();
                    }
                }

                WriteLogLine(Utilities.__FUNCTION__ + ": Exited Menu: " + menuTitle + " - " + menuSubTitle);
            }
            catch (Exception ex)
            {
                // The type test is exact, so a class derived from CommonException takes the
                // generic branch and does not pass its returnCode on.
                string errorMsg = string.Empty;
                if(ex.GetType() == typeof(CommonException))
                {
                    CommonException cex = ex as CommonException;
                    ret = cex.returnCode;

                    errorMsg = "Common Exception occurred - " + ex.Message;
                }
                else
                {
                    // A code already set by an earlier action is kept. Only when ret still holds
                    // the zero value is it replaced with EXCEPTION.
                    if (ret == 0)
                    {
                        ret = CommonReturnCode.EXCEPTION;
                    }

                    errorMsg = "Exception occurred - " + ex.Message + ".";

                }

                Console.WriteLine(errorMsg);
            }

            return ret;
        }

        /*****************************************************************
         *
         *  ConsoleMenu.MenuHandler
         *
         *     Method to handle a simple console menu with menu items handled as a delegate provided in a list
         *     along with the associated menu name, the menu titles being refreshed through a delegate
         *     each time the menu is displayed
         *
         *     Note: an exit (or back) option is always printed as '0)'
         *
         *     list<KvP (string, MenuMethodDelegate)).Key   = Menu Item Name
         *                                           Value = Menu Item Action
         *
         *****************************************************************/

        public delegate CommonReturnCode UpdateTitlesDelegate(out string outMenuTitle, out string outMenuSubTitle);
        /// <summary>
        /// Works like the overload above, but the titles come from onUpdateTitles. It is called
        /// once before the loop, for the entry log line, and again before every redraw, so the
        /// titles can show state changed by the actions.
        /// </summary>
        public static CommonReturnCode MenuHandler(UpdateTitlesDelegate onUpdateTitles, List<KeyValuePair<string, MenuMethodDelegate>> menuOptions, ConsoleMenuOptions options, object[] objects)
        {
            CommonReturnCode ret = CommonReturnCode.SUCCESS;
            bool bRunning = true;
            try
            {
                if (menuOptions == null)
                {
                    throw new CommonException("Menu options are invalid", CommonReturnCode.INVALID_ARG);
                }

                // A null title delegate is rejected before any console work, and INVALID_ARG is
                // returned through the outer catch.
                if(onUpdateTitles == null)
                {
                    throw new CommonException("update titles delegate is invalid", CommonReturnCode.INVALID_ARG);
                }

                const int inputBufferSize = 8192;
                // The same larger-buffer input reader as in the first overload.
                Console.SetIn(_msin = _msin ?? new StreamReader(Console.OpenStandardInput(inputBufferSize), Console.InputEncoding, false, inputBufferSize));

                string menuTitle = string.Empty;
                string menuSubTitle = string.Empty;

                // If the first title fetch fails, the menu is never drawn and the delegate's own
                // code is returned through the outer catch.
                ret = onUpdateTitles(out menuTitle, out menuSubTitle);
                if (ret != CommonReturnCode.SUCCESS)
                {
                    throw new CommonException("Failed to update menu titles", ret);
                }

                WriteLogLine(Utilities.__FUNCTION__ + ": Entered Menu: " + menuTitle + " - " + menuSubTitle);

                while (bRunning)
                {
                    if (options.HasFlag(ConsoleMenuOptions.CLS))
                    {
                        Console.Clear();
                    }

                    // This fetch is outside the inner try. A failure here therefore leaves the
                    // menu entirely, with the delegate's code, instead of redrawing.
                    ret = onUpdateTitles(out menuTitle, out menuSubTitle);
                    if (ret != CommonReturnCode.SUCCESS)
                    {
                        throw new CommonException("Failed to update menu titles", ret);
                    }

                    if (!string.IsNullOrWhiteSpace(menuTitle))
                    {
                        Console.Write(menuTitle + "\n");
                    }

                    if (!string.IsNullOrWhiteSpace(menuSubTitle))
                    {
                        Console.Write("\n" + menuSubTitle + "\n\n");
                    }

                    int index = 0;
                    List<KeyValuePair<string, MenuMethodDelegate>> shownOptions = menuOptions.FindAll(kvp => !string.IsNullOrWhiteSpace(kvp.Key) && kvp.Value != null);
                    foreach (KeyValuePair<string, MenuMethodDelegate> kvp in menuOptions)
                    {
                        if ((kvp.Key != null) && (!string.IsNullOrWhiteSpace(kvp.Key)) && kvp.Value != null)
                        {
                            Console.WriteLine(string.Format("{0}) {1}", index + 1, kvp.Key));
                            ++index;
                        }
                    }

                    if (options.HasFlag(ConsoleMenuOptions.IS_SUBMENU))
                    {
                        Console.WriteLine("0) Back\n");
                    }
                    else
                    {
                        Console.WriteLine("0) Exit\n");
                    }

                    // Get user input
                    Console.Write("Select Option: ");
                    try
                    {
                        int response = Convert.ToInt32(Console.ReadLine());

                        // Validate that 0 has been provided to exit, or that the response is within the bounds
                        if ((response != 0) && ((response < 1) || (response > shownOptions.Count)))
                        {
                            throw new System.ApplicationException("Invalid menu option selected");
                        }

                        if (response == 0)
                        {
                            bRunning = false;
                            continue;
                        }

                        /* 
                        * Note response being 0 has been caught above, hence we need to
                        * subtract 1 in the following function calls to match the user 
                        * selection to the correct place in the options list
                        *
                        * i.e. if the user selects 1, we wish to action index 0 of the list.
                        * */
                        WriteLogLine(string.Format("{0} : option {1} - {2} selected", Utilities.__FUNCTION__, response, shownOptions[response - 1].Key));

                        // The titles are fetched again on the next pass, so whatever this action
                        // changes shows up in the next header.
                        ret = shownOptions[response - 1].Value.Invoke(objects);

                        WriteLogLine(Utilities.__FUNCTION__ + " : " + shownOptions[response - 1].Key + " completed. Result: " + ret.ToStringValue());

                        if (!options.HasFlag(ConsoleMenuOptions.HAS_SUBMENU))
                        {
                            Console.WriteLine(shownOptions[response - 1].Key + " completed. Result: " + ret.ToStringValue());
                            Console.WriteLine("Press any key to continue...");
                            Console.ReadKey();
                        }
                    }
                    catch (Exception exception)
                    {
                        Console.WriteLine(exception.Message);
                        Console.WriteLine("Press any key to continue...");
                        Console.ReadKey();
                    }
                }

                // Logs the titles from the last fetch, which may differ from the ones logged on
                // entry.
                WriteLogLine(Utilities.__FUNCTION__ + ": Exited Menu: " + menuTitle + " - " + menuSubTitle);
            }
            catch (Exception ex)
            {
                string errorMsg = string.Empty;
                if (ex.GetType() == typeof(CommonException))
                {
                    CommonException cex = ex as CommonException;
                    ret = cex.returnCode;

                    errorMsg = "Common Exception occurred - " + ex.Message;
                }
                else
                {
                    if (ret == 0)
                    {
                        ret = CommonReturnCode.EXCEPTION;
                    }

                    errorMsg = "Exception occurred - " + ex.Message + ".";

                }

                Console.WriteLine(errorMsg);
            }

            return ret;
        }

        /// <summary>
        /// Prompts for a non-blank line, prepends prefix and asks the user to confirm the result. Y
        /// returns SUCCESS with the text. C returns CANCELLED with an empty string. N asks again.
        /// With cls the screen is cleared before each prompt; with ynCls it is also cleared before
        /// the confirmation question.
        /// </summary>
        public static CommonReturnCode GetStringInput(string inputMessage, string acceptMessage, bool cls, bool ynCls, string prefix, out string outInputtedString)
        {
            CommonReturnCode ret = CommonReturnCode.SUCCESS;
            string outString = string.Empty;

            string inputtedString = string.Empty;

            bool bRunning = true;

            int bConfirmed = 0;
            try
            {
                while (bRunning)
                {
                    try
                    {
                        if (cls)
                        {
                            Console.Clear();
                        }

                        if (bConfirmed == 0)
                        {
                            Console.Write(inputMessage);

                            // A blank or whitespace-only line throws here. The inner catch shows
                            // the message and the loop asks again, because bRunning is still true.
                            inputtedString = Console.ReadLine();
                            if (string.IsNullOrWhiteSpace(inputtedString))
                            {
                                throw new System.ApplicationException("Input value can not be empty");
                            }

                            if (!string.IsNullOrWhiteSpace(inputtedString))
                            {
                                // The prefix is added before confirmation, so the user confirms,
                                // and the caller receives, the combined text. For example, prefix
                                // "srv-" and typed "01" give "srv-01".
                                inputtedString = prefix + inputtedString;
                            }
                        }
                        else
                        {
                            inputtedString = outString;
                        }

                        char outSelection = '\0';

                        // QUOTED is always set, so the value appears in single quotes. ynCls only
                        // adds CLS to that call.
                        ret = MessageWithSelectYesNoCancel(acceptMessage, (ynCls) ? ConsoleMenuOptions.CLS | ConsoleMenuOptions.QUOTED : ConsoleMenuOptions.QUOTED, inputtedString, out outSelection);
                        switch (ret)
                        {
                            // MessageWithSelectYesNoCancel returns CANCELLED for C and SUCCESS for
                            // Y or N. Both are normal replies here, and the decision is made on
                            // outSelection.
                            case CommonReturnCode.CANCELLED:
                            case CommonReturnCode.SUCCESS:
                            {
                                if (outSelection == 'Y')
                                {
                                    // Y ends the loop. ret is forced to SUCCESS, which also clears
                                    // any EXCEPTION code left by an earlier blank entry.
                                    bRunning = false;
                                    ret = CommonReturnCode.SUCCESS;
                                }
                                else if (outSelection == 'N')
                                {
                                    // N goes round the loop again, which prints the input prompt
                                    // afresh.
                                    bConfirmed = 0;
                                }
                                else if (outSelection == 'C')
                                {
                                    // C ends the loop with CANCELLED and an empty result string.
                                    bRunning = false;
                                    ret = CommonReturnCode.CANCELLED;
                                    inputtedString = string.Empty;
                                }

                                Console.Write("\n");

                                break;
                            }
                            // bRunning is set false before the throw. The inner catch then swallows
                            // the exception and sets EXCEPTION, and the loop ends. For example, an
                            // INVALID_ARG from the confirmation call is returned to the caller as
                            // EXCEPTION.
                            default:
                            {
                                bRunning = false;

                                throw new CommonException("MessageWithSelectYesNoCancel failed", ret);
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        // Clears the text so that a failure never hands back a partial value.
                        inputtedString = string.Empty;
                        ret = CommonReturnCode.EXCEPTION;

                        Console.WriteLine("\n" + exception.Message);
                        Console.WriteLine("Press any key to continue...");
                        Console.ReadKey();
                    }
                }
            }
            catch (Exception ex)
            {
                string errorMsg = string.Empty;
                if (ex.GetType() == typeof(CommonException))
                {
                    CommonException cex = ex as CommonException;
                    ret = cex.returnCode;

                    errorMsg = "Common Exception occurred - " + ex.Message;
                }
                else
                {
                    if (ret == 0)
                    {
                        ret = CommonReturnCode.EXCEPTION;
                    }

                    errorMsg = "Exception occurred - " + ex.Message + ".";

                }

                Console.WriteLine(errorMsg);
            }
            finally
            {
                // Assigning in finally guarantees the out parameter is set on every path,
                // including when an exception is caught.
                outInputtedString = inputtedString;
            }

            return ret;
        }

        /// <summary>
        /// Maps a zero-based list position to the object it represents inside objContainer. This
        /// keeps the displayed strings apart from the objects the caller actually needs.
        /// </summary>
        public delegate CommonReturnCode GetSelectedItemDelegate(object objContainer, int index, out object outObj);

        /// <summary>
        /// Shows menuItems as a numbered list and asks the user to confirm the chosen item. The
        /// zero-based position is then passed to onSelection to get the object. The caller must
        /// keep menuItems in the same order as the objects in objectContainer. The result is
        /// SUCCESS with the object, or CANCELLED with null when the user chooses 0 or C.
        /// </summary>
        public static CommonReturnCode GetMenuSelectionObjectAtIndex(string title, List<string> menuItems, object objectContainer, ConsoleMenuOptions options, GetSelectedItemDelegate onSelection, out object outSelectedObject)
        {
            bool bRunning = true;
            int input = 0;

            CommonReturnCode ret = CommonReturnCode.SUCCESS;
            object outObj = null;

            WriteLogLine(Utilities.__FUNCTION__ + " : Console Menu function entered");
            try
            {
                // Each null argument is reported as INVALID_ARG through the outer catch, with a
                // null object.
                if(menuItems == null)
                {
                    throw new CommonException("menuItems argument is invalid", CommonReturnCode.INVALID_ARG);
                }
                else if (objectContainer == null)
                {
                    throw new CommonException("objectCotnainer argument is invalid", CommonReturnCode.INVALID_ARG);
                }
                else if (onSelection == null)
                {
                    throw new CommonException("onSelection argument is invalid", CommonReturnCode.INVALID_ARG);
                }

                while (bRunning)
                {
                    if (options.HasFlag(ConsoleMenuOptions.CLS))
                    {
                        Console.Clear();
                    }

                    // A null title prints as an empty line.
                    Console.WriteLine(title ?? "");
                    Console.Write("\n");

                    int index = 0;
                    // Unlike MenuHandler, every entry is numbered, including null or blank ones,
                    // so the printed numbers always match the list positions plus one.
                    foreach(string str in menuItems)
                    {
                        ++index;
                        Console.WriteLine(string.Format("{0}) '{1}'.", index, str));
                    }
                    
                    if (options.HasFlag(ConsoleMenuOptions.IS_SUBMENU))
                    {
                        Console.WriteLine("0) Back\n");
                    }
                    else
                    {
                        Console.WriteLine("0) Exit\n");
                    }

                    // Get user input
                    Console.Write("Select Option: ");
                    try
                    {
                        // As in MenuHandler, null input becomes 0 and means Back or Exit.
                        // Non-numeric input is reported and the menu is drawn again.
                        input = Convert.ToInt32(Console.ReadLine());

                        // Validate that 0 has been provided to exit, or that the response is within the bounds
                        if ((input < 0) || (input > menuItems.Count))
                        {
                            // For a three-item list, 0 to 3 are accepted; 4 or -1 end up here, and
                            // the list is shown again after a key press.
                            throw new System.ApplicationException("Invalid menu option selected");
                        }

                        if (input == 0)
                        {
                            // Choosing 0 is reported as CANCELLED rather than SUCCESS, so callers
                            // can tell that no object was picked.
                            bRunning = false;
                            ret = CommonReturnCode.CANCELLED;
                            continue;
                        }

                        /* 
                        * Note response being 0 has been caught above, hence we need to
                        * subtract 1 in the following function calls to match the user 
                        * selection to the correct place in the options list
                        *
                        * i.e. if the user selects 1, we wish to action index 0 of the list.
                        * */
                        string selectedMenuItem = menuItems[input - 1];

                        char outSelection = '\0';
                        // Asks "Is the Menu Item '<item>' correct?". Y accepts, N shows the list
                        // again and C cancels.
                        ret = MessageWithSelectYesNoCancel("Is the Menu Item", ConsoleMenuOptions.QUOTED, selectedMenuItem, out outSelection);
                        switch (ret)
                        {
                            case CommonReturnCode.CANCELLED:
                            case CommonReturnCode.SUCCESS:
                                {
                                    if (outSelection == 'Y')
                                    {
                                        // input - 1 turns the printed number back into a list
                                        // position. If onSelection fails, the throw happens before
                                        // bRunning is cleared, so the inner catch reports it and the
                                        // list is shown again.
                                        ret = onSelection(objectContainer, input - 1, out outObj);
                                        if (ret != CommonReturnCode.SUCCESS)
                                        {
                                            throw new CommonException("Failed to select the response object", ret);
                                        }

                                        bRunning = false;
                                        ret = CommonReturnCode.SUCCESS;
                                    }
                                    else if (outSelection == 'N')
                                    {
                                        // show the menu again
                                    }
                                    else if (outSelection == 'C')
                                    {
                                        // C returns CANCELLED, just as choosing 0 does.
                                        bRunning = false;
                                        ret = CommonReturnCode.CANCELLED;
                                        outObj = null;
                                    }

                                    Console.Write("\n");

                                    break;
                                }
                            default:
                                {
                                    // bRunning is cleared before the throw. The inner catch therefore
                                    // ends the loop, and ret keeps the failing code from the
                                    // confirmation call.
                                    bRunning = false;

                                    throw new CommonException("MessageWithSelectYesNoCancel failed", ret);
                                }
                        }
                    }
                    catch (Exception exception)
                    {
                        // Catches format, range and selection failures and shows the list again.
                        Console.WriteLine(exception.Message);
                        Console.WriteLine("Press any key to continue...");
                        Console.ReadKey();
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached only from the argument checks, because every exception thrown inside the
                // loop is caught by the inner catch.
                outObj = null;

                string errorMsg = string.Empty;
                if (ex.GetType() == typeof(CommonException))
                {
                    CommonException cex = ex as CommonException;
                    ret = cex.returnCode;

                    errorMsg = "Common Exception occurred - " + ex.Message;
                }
                else
                {
                    if (ret == 0)
                    {
                        ret = CommonReturnCode.EXCEPTION;
                    }

                    errorMsg = "Exception occurred - " + ex.Message + ".";

                }

                Console.WriteLine(errorMsg);
            }
            finally
            {
                // The out parameter is set on every path: null unless a Y confirmation succeeded.
                outSelectedObject = outObj;
            }

            // On SUCCESS, input is still the number the user chose, so input - 1 names the chosen
            // item in the log.
            if (ret == CommonReturnCode.SUCCESS)
            {
                WriteLogLine(string.Format("{0} : option {1} - '{2}' selected", Utilities.__FUNCTION__, input, menuItems[input - 1]));
            }
            else if (ret == CommonReturnCode.CANCELLED)
            {
                WriteLogLine(Utilities.__FUNCTION__ + " : Menu item selection cancelled by user");
            }
            else
            {
                WriteLogLine(Utilities.__FUNCTION__ + " : Unable to select an appropriate menu item due to processing issue");
            }

            return ret;
        }

        /// <summary>
        /// Same flow as GetMenuSelectionObjectAtIndex, but without a container or delegate. The
        /// caller gets the zero-based position of the confirmed item, or -1 when nothing was
        /// chosen.
        /// </summary>
        public static CommonReturnCode GetMenuSelectionIndex(string title, List<string> menuItems, ConsoleMenuOptions options, out int outSelectedIndex)
        {
            bool bRunning = true;
            int input = 0;

            CommonReturnCode ret = CommonReturnCode.SUCCESS;
            // -1 means no selection. It stays -1 unless a Y confirmation succeeds.
            int index = -1;

            WriteLogLine(Utilities.__FUNCTION__ + " : Console Menu function entered");
            try
            {
                // Only menuItems is checked. A null list returns INVALID_ARG with index -1.
                if (menuItems == null)
                {
                    throw new CommonException("menuItems argument is invalid", CommonReturnCode.INVALID_ARG);
                }

                while (bRunning)
                {
                    if (options.HasFlag(ConsoleMenuOptions.CLS))
                    {
                        Console.Clear();
                    }

                    Console.WriteLine(title ?? "");
                    Console.Write("\n");

                    // Numbers every entry so that the printed number minus one is always the list
                    // position.
                    int lindex = 0;
                    foreach (string str in menuItems)
                    {
                        ++lindex;
                        Console.WriteLine(string.Format("{0}) '{1}'.", lindex, str));
                    }

                    if (options.HasFlag(ConsoleMenuOptions.IS_SUBMENU))
                    {
                        Console.WriteLine("0) Back\n");
                    }
                    else
                    {
                        Console.WriteLine("0) Exit\n");
                    }

                    // Get user input
                    Console.Write("Select Option: ");
                    try
                    {
                        // Null input becomes 0 (Back or Exit). Non-numeric text is reported by the
                        // inner catch and the list is drawn again.
                        input = Convert.ToInt32(Console.ReadLine());

                        // Validate that 0 has been provided to exit, or that the response is within the bounds
                        if ((input < 0) || (input > menuItems.Count))
                        {
                            throw new System.ApplicationException("Invalid menu option selected");
                        }

                        // As in the object variant, 0 is reported as CANCELLED.
                        if (input == 0)
                        {
                            bRunning = false;
                            ret = CommonReturnCode.CANCELLED;
                            continue;
                        }

                        /* 
                        * Note response being 0 has been caught above, hence we need to
                        * subtract 1 in the following function calls to match the user 
                        * selection to the correct place in the options list
                        *
                        * i.e. if the user selects 1, we wish to action index 0 of the list.
                        * */
                        string selectedMenuItem = menuItems[input - 1];

                        char outSelection = '\0';
                        // The chosen item is shown quoted for a y/n/c confirmation.
                        ret = MessageWithSelectYesNoCancel("Is the Menu Item", ConsoleMenuOptions.QUOTED, selectedMenuItem, out outSelection);
                        switch (ret)
                        {
                            case CommonReturnCode.CANCELLED:
                            case CommonReturnCode.SUCCESS:
                            {
                                if (outSelection == 'Y')
                                {
                                    bRunning = false;

                                    // For example, a confirmed choice of 2 sets index to 1.
                                    index = input - 1;
                                    ret = CommonReturnCode.SUCCESS;
                                }
                                else if (outSelection == 'N')
                                {
                                    // show the menu again
                                }
                                else if (outSelection == 'C')
                                {
                                    bRunning = false;
                                    ret = CommonReturnCode.CANCELLED;
                                    // Cancelling at the confirmation resets the index, so the
                                    // caller never gets a half-chosen position.
                                    index = -1;
                                }

                                Console.Write("\n");

                                break;
                            }
                            default:
                            {
                                // bRunning is cleared first, so once the inner catch has shown the
                                // error the loop ends, and ret keeps the confirmation call's
                                // failure code.
                                bRunning = false;

                                throw new CommonException("MessageWithSelectYesNoCancel failed", ret);
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        // Prints the message and waits for a key; the list is then shown again
                        // unless bRunning was cleared.
                        Console.WriteLine(exception.Message);
                        Console.WriteLine("Press any key to continue...");
                        Console.ReadKey();
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached only from the null-list check; every exception inside the loop is caught
                // by the inner catch.
                index = -1;

                string errorMsg = string.Empty;
                if (ex.GetType() == typeof(CommonException))
                {
                    CommonException cex = ex as CommonException;
                    ret = cex.returnCode;

                    errorMsg = "Common Exception occurred - " + ex.Message;
                }
                else
                {
                    if (ret == 0)
                    {
                        ret = CommonReturnCode.EXCEPTION;
                    }

                    errorMsg = "Exception occurred - " + ex.Message + ".";

                }

                Console.WriteLine(errorMsg);
            }
            finally
            {
                // Assigned in finally so that the out parameter is always set.
                outSelectedIndex = index;
            }

            // On SUCCESS, input holds the confirmed number, and it is used to name the item in the
            // log.
            if (ret == CommonReturnCode.SUCCESS)
            {
                WriteLogLine(string.Format("{0} : option {1} - '{2}' selected", Utilities.__FUNCTION__, input, menuItems[input - 1]));
            }
            else if (ret == CommonReturnCode.CANCELLED)
            {
                WriteLogLine(Utilities.__FUNCTION__ + " : Menu item selection cancelled by user");
            }
            else
            {
                WriteLogLine(Utilities.__FUNCTION__ + " : Unable to select an appropriate menu item due to processing issue");
            }

            return ret;
        }

        /// <summary>
        /// Asks a yes/no/cancel question until the reply starts with y, n or c, in either case. It
        /// returns SUCCESS with 'Y' or 'N', or CANCELLED with 'C'. The other methods treat those
        /// two codes as normal replies and branch on the character. An empty message gives
        /// INVALID_ARG and '\0'.
        /// </summary>
        public static CommonReturnCode MessageWithSelectYesNoCancel(string msg, ConsoleMenuOptions options, string value, out char outSelection)
        {
            CommonReturnCode ret = CommonReturnCode.SUCCESS;
            bool bRunning = true;

            char selection = '\0';
            try
            {
                // A null or whitespace-only message is rejected before anything is printed.
                if (string.IsNullOrWhiteSpace(msg))
                {
                    throw new CommonException("message argument is invalid", CommonReturnCode.INVALID_ARG);
                }

                // A do-while, so the question is always asked at least once.
                do
                {
                    if(options.HasFlag(ConsoleMenuOptions.CLS))
                    {
                        Console.Clear();
                    }

                    // Without a value, only the message and the choices are printed, with no
                    // "correct?" wording.
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        // QUOTED wraps the value in single quotes. Otherwise it is printed bare
                        // after a space.
                        if (options.HasFlag(ConsoleMenuOptions.QUOTED))
                        {
                            Console.Write(msg + " '" + value + "' correct? (y)es/(n)o/(c)ancel): ");
                        }
                        else
                        {
                            Console.Write(msg + " " + value + " correct? (y)es/(n)o/(c)ancel): ");
                        }
                    }
                    else
                    {
                        Console.Write(msg + " (y)es/(n)o/(c)ancel): ");

                    }

                    // Get user input
                    string inputChar = Console.ReadLine();
                    // Only the first character counts. For example, "yes", "Yup" and "y" all give
                    // 'Y', and "no thanks" gives 'N'. A null (end of input), empty or other reply
                    // is rejected.
                    if (string.IsNullOrEmpty(inputChar) || ((inputChar[0] != 'C' && inputChar[0] != 'c') && (inputChar[0] != 'Y' && inputChar[0] != 'y') && (inputChar[0] != 'N' && inputChar[0] != 'n')))
                    {
                        Console.WriteLine("Invalid selection please select from y/n/c");
                        Console.WriteLine("Press any key to continue.....");
                        Console.ReadKey();
                        // In a do-while, continue jumps to the condition. bRunning is still true, so
                        // the question is asked again.
                        continue;
                    }

                    // Replies are normalised to upper case, so callers only have to compare
                    // against 'Y', 'N' and 'C'.
                    if (inputChar[0] == 'Y' || inputChar[0] == 'y')
                    {
                        bRunning = false;
                        selection = 'Y';
                        ret = CommonReturnCode.SUCCESS;
                    }
                    else if (inputChar[0] == 'N' || inputChar[0] == 'n')
                    {
                        bRunning = false;
                        selection = 'N';
                        ret = CommonReturnCode.SUCCESS;
                    }
                    else if (inputChar[0] == 'C' || inputChar[0] == 'c')
                    {
                        bRunning = false;
                        selection = 'C';
                        // Cancel is the only reply that changes the return code. This is why
                        // callers handle CANCELLED together with SUCCESS.
                        ret = CommonReturnCode.CANCELLED;
                    }

                    // bRunning is false by now, so this continue exits the loop through the
                    // condition.
                    continue;

                }
                while (bRunning);
            }
            catch (Exception ex)
            {
                // On failure the selection is '\0', which matches none of the 'Y', 'N' or 'C'
                // branches in the callers.
                selection = '\0';

                string errorMsg = string.Empty;
                if (ex.GetType() == typeof(CommonException))
                {
                    CommonException cex = ex as CommonException;
                    ret = cex.returnCode;

                    errorMsg = "Common Exception occurred - " + ex.Message;
                }
                else
                {
                    if (ret == 0)
                    {
                        ret = CommonReturnCode.EXCEPTION;
                    }

                    errorMsg = "Exception occurred - " + ex.Message + ".";

                }
                Console.WriteLine(errorMsg);
            }
            finally
            {
                // The out parameter is set on every path, because the assignment is in finally.
                outSelection = selection;
            }

            return ret;
        }

    }

    /// <summary>
    /// Bit flags that are combined with | and tested with HasFlag. For example, CLS | QUOTED is
    /// 0xC.
    /// </summary>
    [Flags]
    public enum ConsoleMenuOptions : UInt32
    {
        /// <summary>
        /// The zero value. HasFlag(NONE) is true for every value, so it is only meaningful as "no
        /// options".
        /// </summary>
        NONE = 0x0,
        /// <summary>
        /// Tells MenuHandler to skip the result line and key pause after an action, so the menu is
        /// redrawn straight away when a nested menu returns.
        /// </summary>
        HAS_SUBMENU = 0x0000_0001,
        /// <summary>
        /// Labels choice 0 as "Back" instead of "Exit". Choosing it still just returns to the
        /// caller.
        /// </summary>
        IS_SUBMENU = 0x0000_0002,
        /// <summary>
        /// Clears the console before each menu redraw or question.
        /// </summary>
        CLS = 0x0000_0004,
        /// <summary>
        /// Used only by MessageWithSelectYesNoCancel, to put single quotes around the value being
        /// confirmed.
        /// </summary>
        QUOTED = 0x0000_0008,

    }
}
