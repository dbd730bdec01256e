// The reconnect indicator and the error UI (AppReconnectIndicator): the indicator takes the state
// of Blazor's connection (show, retrying, failed, rejected, paused, resume-failed, hide) as its
// data-state, which its stylesheet shows; its buttons retry, reload and resume.
(() => {
    const indicator = () => document.getElementById('components-reconnect-modal');

    const show = (state, attempt) => {
        const element = indicator();
        if (!element) {
            return;
        }
        element.dataset.state = state;
        const text = element.querySelector('[data-reconnect-attempt]');
        if (text && attempt) {
            text.textContent = text.dataset.reconnectAttempt.replace('{0}', attempt);
        }
    };

    document.addEventListener('components-reconnect-state-changed', e => show(e.detail.state, e.detail.currentAttempt), true);

    document.addEventListener('click', async e => {
        const action = e.target.closest('[data-reconnect-action], #blazor-error-ui .reload');
        if (!action) {
            return;
        }
        switch (action.dataset.reconnectAction ?? 'reload') {
            case 'retry':
                show('retrying');
                if (!await Blazor.reconnect() && !await Blazor.resumeCircuit()) {
                    location.reload();
                }
                break;
            case 'resume':
                show('retrying');
                show(await Blazor.resumeCircuit() ? 'hide' : 'resume-failed');
                break;
            default:
                location.reload();
        }
    });
})();
