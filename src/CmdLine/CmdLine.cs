class CmdLine
   {
   //------------------------------------------------------------------------
   // Name:         GetNonOptionArgs
   // Description:  gets the non-option arguments
   // Known Bugs:   none
   //------------------------------------------------------------------------
   public static string[] GetNonOptionArgs(string[] args)
      {
      // Empty arguments are neither options nor non-options, so they never appear in the result.
      string[] sRetArray = new string[] { };
      foreach (string arg in args)
         if ((arg.Length >= 1) && ((arg[0] != '/') && (arg[0] != '-')))
            {
            // Grows by one each time so the result keeps the arguments in their original order.
            System.Array.Resize(ref sRetArray, sRetArray.Length + 1);
            sRetArray[sRetArray.Length - 1] = arg;
            }
      return sRetArray;
      }

   //------------------------------------------------------------------------
   // Name:         OptionExists
   // Description:  finds out whether argument was passed on the command line
   //  bCaseSensitive: specifies whether the search is case sensitive
   // Known Bugs:   none
   //------------------------------------------------------------------------
   public static bool OptionExists(string[] args, string sOption, bool bCaseSensitive)
      {
      foreach (string arg in args)
         {
         if (arg.Length >= 1)
            {
            string sTempOption;
            if (arg[0] == '-')
               {
               sTempOption = arg.Substring(1);
               // A leading "--" is stripped as a whole, so "--out", "-out" and "/out" all match
               // "out".
               if (((arg.Length > 1) && (arg[1] == '-')))
                  sTempOption = arg.Substring(2);
               }
            else if (arg[0] == '/')
               sTempOption = arg.Substring(1);
            else
               continue; // Loop to next arg since this one isn't an option and therefore can't match.

            if (bCaseSensitive)
               {
               if (sTempOption == sOption)
                  return true;
               }
            else if (sTempOption.ToLower() == sOption.ToLower())
               return true;
            }
         }
      return false;
      }
   /// <summary>
   /// Defaults to a case-insensitive match.
   /// </summary>
   public static bool OptionExists(string[] args, string sOption)
      {
      return OptionExists(args, sOption, false);
      }

   //------------------------------------------------------------------------
   // Name:         GetNextNonOptionArg
   // Description:  gets the non-option argument immediately after a given
   //               option argument
   // Known Bugs:   none
   //------------------------------------------------------------------------
   public static string GetNextNonOptionArg(string[] args, string sOption, bool bCaseSensitive)
      {
      bool bFoundOption = false;
      foreach (string arg in args)
         {
         if (arg.Length >= 1)
            {
            string valueToMatch;
            if (arg[0] == '-')
               {
               valueToMatch = arg.Substring(1);
               if (arg.Length > 1 && arg[1] == '-')
                  valueToMatch = arg.Substring(2);
               }
            else if (arg[0] == '/')
               valueToMatch = arg.Substring(1);
            else // is a parameter
                {
                // Once the option has matched, later options are skipped rather than resetting the
                // search, so {"-o", "-v", "file"} with "o" returns "file".
                if (bFoundOption)
                    return arg;
                continue;
                }

            if (bCaseSensitive)
               {
               if (valueToMatch == sOption)
                  bFoundOption = true;
               }
            else if (valueToMatch.ToLower() == sOption.ToLower())
               bFoundOption = true;
            }
         }
      // Empty string means either the option never appeared or no non-option argument followed it.
      return "";
      }
   public static string GetNextNonOptionArg(string[] args, string sOption)
      {
      return GetNextNonOptionArg(args, sOption, false);
      }
   }
