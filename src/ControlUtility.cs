/*
 * Finds the first control with a given ID in an ASP.NET control tree by depth-first search,
 * returning null when no control matches.
 */
using System.Web;
using System.Web.UI;

namespace RalbeTec.ILLiad.WebCirculation
{
    public class ControlUtility
    {

        /// <summary>
        /// Searches each control's whole subtree before moving to the next sibling, so the first
        /// match in that order wins when IDs repeat. An empty collection returns null.
        /// </summary>
        public static System.Web.UI.Control FindControl(string id, System.Web.UI.ControlCollection col)
        {
            foreach (Control ctl in col)
            {
                Control target = FindControlRecursive(ctl, id);
                if (target != null)
                {
                    return target;
                }
            }

            return null;
        }

        private static System.Web.UI.Control FindControlRecursive(Control root, string id)
        {
            // Controls without an ID are skipped, so a null id never matches. The comparison is
            // ordinal and case-sensitive.
            if (root.ID != null && root.ID == id)
            {
                return root;
            }

            foreach (System.Web.UI.Control ctl in root.Controls)
            {
                Control target = FindControlRecursive(ctl, id);
                if (target != null)
                {
                    return target;
                }
            }

            return null;
        }
    }
}
