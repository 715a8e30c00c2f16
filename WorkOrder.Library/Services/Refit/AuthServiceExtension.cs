using Refit;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WorkOrder.Services.Refit
{
  public static class AuthServiceExtension
  {
    /// <summary>
    /// Joins the pairs as key=value with "&amp;", each value URL-encoded. For example, {a:1, b:2}
    /// gives "a=1&amp;b=2", and an empty dictionary gives an empty string.
    /// </summary>
    public static string GetUrlParam(this Dictionary<string, string> param)
    {
      return param.ToList().GetUrlParam();
    }

    static string GetUrlParam(this IEnumerable<KeyValuePair<string, string>> param)
    {
      return string.Join("&", param.Select(item => item.Key + "=" + Uri.EscapeDataString(item.Value ?? "")));
    }
  }
}
