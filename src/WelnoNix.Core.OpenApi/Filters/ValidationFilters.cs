using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace WelnoNix.Core.OpenApi.Filters;

/// <summary>
/// Defines an action filter that validates model binding results before executing an action.
/// </summary>
public class ValidationFilters : IAsyncActionFilter
{
    /// <summary>
    /// Called asynchronously before the action filter executes.
    /// </summary>
    /// <param name="context">The <see cref="ActionExecutingContext"/> containing information about the action executing, including model state.</param>
    /// <param name="next">The delegate to invoke the next action filter or the action itself if this is the last filter.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        // Binding or validation errors end the request with 400 and the ModelState errors as the
        // body.
        if(!context.ModelState.IsValid)
        {
            context.Result = new BadRequestObjectResult(context.ModelState);
            // Setting Result without calling next stops the action and the later filters from
            // running.
            return;
        }
        await next();
    }
}
