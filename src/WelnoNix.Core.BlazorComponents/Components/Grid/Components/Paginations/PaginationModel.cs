/*
 * Describes one page entry a pager can offer: its number, its label, whether it may be picked and
 * whether it is the current one. The constructors chain so Text defaults to the page number as a
 * string and Enabled to true; Active starts false.
 */
using WelnoNix.Core.BlazorComponents.Components.Grid.Configurations.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Diagnostics.CodeAnalysis;
using System.Timers;

namespace WelnoNix.Core.BlazorComponents.Components.Grid.Components.Paginations
{
    [ExcludeFromCodeCoverage]
    public class PaginationModel
    {


        public PaginationModel(int page)
            : this(page, true)
        {

        }

        public PaginationModel(int page, bool enabled)
            : this(page, enabled, page.ToString())
        {

        }

        public PaginationModel(int page, bool enabled, string text)
        {
            Page = page;
            Enabled = enabled;
            Text = text;
        }

        public string Text { get; set; }
        public int Page { get; set; }
        public bool Enabled { get; set; }
        public bool Active { get; set; }
    }
}
