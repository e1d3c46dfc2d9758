/*
 * Deselects every option of a select element found by the Tag, Type and INDEX search. For a
 * multi-select list it clears each option's selected flag one by one; for a single-select list it
 * sets selectedIndex to -1. Success is reported only when the found element is a select element.
 */
using System;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command.DOMCommands
{
    /// <summary>
    /// Clears the selection in a select list.
    /// </summary>
    class ClearSelectionCommand : DOMCommand
    {
        public const string ActionName = "ClearSelection";
        public override string Name
        {
            get
            {
                return ActionName;
            }
        }

        public override Result.ResultBase Execute()
        {
            var result = new Result.ResultBase();
            result.Source = this;
            result.IsSuccess = false;
            if (Document != null)
            {
                IHTMLElement element = DOMPathSearcher.SearchElement(Document, Tag, Type, INDEX);

                // No match, or a match of any other element kind, leaves IsSuccess false and
                // changes nothing.
                if (element != null && element is IHTMLSelectElement)
                {
                    IHTMLSelectElement tmpCast = element as IHTMLSelectElement;
                    
                    if (tmpCast.multiple)
                    {
                        for (int i = 0; i < tmpCast.length; i++)
                        {
                            // item(i, 0) picks the option at position i; the loop visits every
                            // position from 0 to length minus one.
                            IHTMLOptionElement childElement = (tmpCast.item(i, 0) as IHTMLOptionElement);
                            childElement.selected = false;
                        }
                    }
                    else
                    {
                        // A selectedIndex of -1 leaves no option selected in a single-select list.
                        tmpCast.selectedIndex = -1;
                    }
                    result.IsSuccess = true;

                }

            }

            return result;
        }
    }
}
