/*
 * The base of the client core's components. It hands them the services they use, fills their
 * [AutoInject] fields from the scope's services before they initialise, and runs their hooks
 * (OnInitAsync, OnParamsSetAsync, OnAfterFirstRenderAsync) with every failure handed to the
 * ExceptionHandler. CurrentCancellationToken is cancelled when the component is disposed, so work
 * it started ends with it quietly.
 */
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;

namespace AdminPanel.Client.Core.Components;

public abstract class AppComponentBase : ComponentBase, IAsyncDisposable
{
    private readonly CancellationTokenSource cancellation = new();

    [Inject] private IServiceProvider Services { get; set; } = default!;
    [Inject] protected IStringLocalizer<AppStrings> Localizer { get; set; } = default!;
    [Inject] protected AuthManager AuthManager { get; set; } = default!;
    [Inject] protected NavigationManager NavigationManager { get; set; } = default!;
    [Inject] protected PubSubService PubSubService { get; set; } = default!;
    [Inject] protected ExceptionHandler ExceptionHandler { get; set; } = default!;
    [Inject] protected StorageService StorageService { get; set; } = default!;
    [Inject] protected TimeZoneService TimeZoneService { get; set; } = default!;
    [Inject] protected TimeProvider TimeProvider { get; set; } = default!;
    [Inject] protected SnackBarService SnackBarService { get; set; } = default!;
    [Inject] protected IConfiguration Configuration { get; set; } = default!;
    [Inject] protected AbsoluteServerAddressProvider AbsoluteServerAddress { get; set; } = default!;

    [CascadingParameter] protected Task<AuthenticationState> AuthenticationStateTask { get; set; } = default!;

    protected CancellationToken CurrentCancellationToken => cancellation.Token;

    /// <summary>
    /// True while the page is rendered on the server before it is interactive: the browser's
    /// storage and scripts are out of reach then.
    /// </summary>
    protected bool InPrerenderSession => !RendererInfo.IsInteractive;

    protected virtual Task OnInitAsync() => Task.CompletedTask;

    protected virtual Task OnParamsSetAsync() => Task.CompletedTask;

    protected virtual Task OnAfterFirstRenderAsync() => Task.CompletedTask;

    protected virtual ValueTask DisposeAsync(bool disposing) => ValueTask.CompletedTask;

    protected override async Task OnInitializedAsync()
    {
        foreach (var field in FieldsToInject(GetType()))
        {
            field.SetValue(this, Services.GetRequiredService(field.FieldType));
        }

        await Handled(OnInitAsync);
    }

    protected override Task OnParametersSetAsync() => Handled(OnParamsSetAsync);

    protected override Task OnAfterRenderAsync(bool firstRender) => firstRender ? Handled(OnAfterFirstRenderAsync) : Task.CompletedTask;

    public async ValueTask DisposeAsync()
    {
        await cancellation.CancelAsync();
        await DisposeAsync(true);
        GC.SuppressFinalize(this);
    }

    protected Action WrapHandled(Action action) => () =>
    {
        try
        {
            action();
        }
        catch (Exception exception)
        {
            ExceptionHandler.Handle(exception);
        }
    };

    protected Func<Task> WrapHandled(Func<Task> action) => () => Handled(action);

    protected Func<T, Task> WrapHandled<T>(Func<T, Task> action) => argument => Handled(() => action(argument));

    private async Task Handled(Func<Task> action)
    {
        try
        {
            await action();
        }
        catch (OperationCanceledException) when (CurrentCancellationToken.IsCancellationRequested)
        {
            // The component is gone: its work ends quietly.
        }
        catch (Exception exception)
        {
            ExceptionHandler.Handle(exception);
        }
    }

    private static IEnumerable<FieldInfo> FieldsToInject(Type? type)
    {
        for (; type is not null && type != typeof(AppComponentBase); type = type.BaseType)
        {
            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
            {
                if (field.IsDefined(typeof(AutoInjectAttribute)))
                {
                    yield return field;
                }
            }
        }
    }
}
