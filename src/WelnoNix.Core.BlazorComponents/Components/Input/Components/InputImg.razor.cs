/*
 * A file picker that reads a chosen image no larger than MaxSize bytes into memory, encodes it as
 * Base64 and passes the string to the parent through OnSelectedImage. The parent supplies the
 * preview markup through ControlImagenProfile, and this component adds a red error line under it
 * while IsError is set. OnChange updates IsError, ErrorMessage and ImageURL for each selected
 * file, and the following render shows the outcome.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.DataAnnotations;
namespace WelnoNix.Core.BlazorComponents.Components.Input.Components
{
    public class InputImg : ComponentBase
    {
        #region properties

        /// <summary>
        /// Text of the error line; it is rendered only while IsError is true.
        /// </summary>
        private string? ErrorMessage;

        /// <summary>
        /// Base64 text of the last accepted file, without any data-URL prefix.
        /// </summary>
        private string? imageBase64 = null;

        [Inject]
        IJSRuntime Js
        {
            get; set;
        }

        [Parameter]
        public string Label { get; set; } = "Image";

        [Parameter]
        public string TextButton { get; set; } = "Upload file";

        [Parameter]
        public string? ClassLabel { get; set; }

        [Parameter]
        public string? ClassImage { get; set; }

        [Parameter]
        public string? ClassFileImput { get; set; }

        [Parameter]
        public EventCallback<string?> OnSelectedImage { get; set; }

        [Parameter]
        public string? ImageURL { get; set; }

        [Parameter]
        public RenderFragment? ControlImagenProfile { get; set; }

        public bool IsError { get; set; }

        /// <summary>
        /// Largest accepted file size in bytes; it is also passed as the stream limit to
        /// OpenReadStream.
        /// </summary>
        public int MaxSize { get; set; } = 512000;


        #endregion

        #region buildRenderTree
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddContent(1, ControlImagenProfile);
            if (IsError)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "small font-italic text-muted mb-4");
                builder.OpenElement(4, "strong");
                builder.AddAttribute(5, "style", "color:red");
                builder.AddContent(6, ErrorMessage);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", ClassFileImput);
            // InputFile gets the id "file-input", so the label below with for="file-input" opens
            // its file dialog when clicked.
            builder.OpenComponent<InputFile>(10);
            builder.AddComponentParameter(11, "id", "file-input");
            builder.AddComponentParameter(12, "class", "file-input__input");
            // accept only filters the browser's file dialog; OnChange itself checks nothing but
            // the size.
            builder.AddComponentParameter(13, "accept", ".jpg,.jpeg,.png");
            builder.AddComponentParameter(14, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnChange));
            builder.CloseComponent();
            builder.OpenElement(16, "label");
            builder.AddAttribute(17, "class", "file-input__label");
            builder.AddAttribute(18, "for", "file-input");
            builder.AddMarkupContent(19, "<svg aria-hidden=\"true\" focusable=\"false\" data-prefix=\"fas\" data-icon=\"upload\" class=\"svg-inline--fa fa-upload fa-w-16\" role=\"img\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 512 512\"><path fill=\"currentColor\" d=\"M296 384h-80c-13.3 0-24-10.7-24-24V192h-87.7c-17.8 0-26.7-21.5-14.1-34.1L242.3 5.7c7.5-7.5 19.8-7.5 27.3 0l152.2 152.2c12.6 12.6 3.7 34.1-14.1 34.1H320v168c0 13.3-10.7 24-24 24zm216-8v112c0 13.3-10.7 24-24 24H24c-13.3 0-24-10.7-24-24V376c0-13.3 10.7-24 24-24h136v8c0 30.9 25.1 56 56 56h80c30.9 0 56-25.1 56-56v-8h136c13.3 0 24 10.7 24 24zm-124 88c0-11-9-20-20-20s-20 9-20 20 9 20 20 20 20-9 20-20zm64 0c0-11-9-20-20-20s-20 9-20 20 9 20 20 20 20-9 20-20z\"></path></svg>");
            builder.OpenElement(20, "span");
            builder.AddContent(21, TextButton);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        #endregion

        #region methods


        /// <summary>
        /// Each selected file is handled in turn, so with several files the state left by the last
        /// one is what gets rendered.
        /// </summary>
        private async Task OnChange(InputFileChangeEventArgs e)
        {

            var files = e.GetMultipleFiles();

            foreach (var item in files)
            {
                if (item.Size <= MaxSize)
                {
                    IsError = false;

                    // The buffer is sized to the reported length, and ReadExactlyAsync fills it
                    // completely or throws EndOfStreamException if the stream ends early;
                    // OpenReadStream's MaxSize limit is not reached, thanks to the size check
                    // above.
                    var buffer = new byte[item.Size];

                    using var stream = item.OpenReadStream(MaxSize);

                    await stream.ReadExactlyAsync(buffer);

                    this.imageBase64 = Convert.ToBase64String(buffer);

                    // The parent receives the Base64 string before the local state is reset and
                    // re-rendered.
                    await OnSelectedImage.InvokeAsync(imageBase64);

                    this.ImageURL = null;

                    ErrorMessage = null;
                    StateHasChanged();

                }
                else
                {

                    // Oversized files set the error flag and message and clear ImageURL without
                    // reading the file or calling OnSelectedImage.
                    IsError = true;
                    ErrorMessage = "5 MB size exceeded";

                    this.ImageURL = null;

                }
            }
        }
        #endregion
    }
}
