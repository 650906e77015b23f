/*
 * Joins an order id and a number with an underscore into a detail string, pulls the first id of
 * uppercase letters, a dash and digits out of text, and reads the number back from after the first
 * underscore.
 */
using System;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Effects;


namespace Elvadex.ProjectManagement
{
  public class Utils
  {
    public static string ParseOrderId(String txt)
    {
      var match = Regex.Match(txt, OrderIdPattern);

      if (match.Success)

        return match.Value;
      return null;
    }


    public static string GetOrderDetail(string orderId, int detailNumber)
    {
      return orderId + "_" + detailNumber.ToString();
    }


    public static int GetDetailNumber(string txt)
    {
      int detailNumber; 
      int underscoreIndex = txt.IndexOf("_");

      if (underscoreIndex > -1)
      {
        // TryParse gives 0 on failure, so "AB-1_x" and "AB-1_2_3" both yield 0.
        int.TryParse(txt.Substring(underscoreIndex + 1), out detailNumber);
      }
      else
      {
        detailNumber = 0;
      }

      return detailNumber;
    }

    private static readonly string OrderIdPattern = "[A-Z]+-\\d+";
  }
}
