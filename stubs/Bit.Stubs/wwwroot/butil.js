// Stand-in for Bit.Butil's browser part: listeners that call a .NET handler, kept by id.
const listeners = new Map();
let lastId = 0;

function add(target, type, listener) {
    listeners.set(++lastId, () => target.removeEventListener(type, listener));
    target.addEventListener(type, listener);
    return lastId;
}

export function subscribeVisibility(handler) {
    return add(document, 'visibilitychange', () => handler.invokeMethodAsync('Invoke', document.visibilityState));
}

export function subscribeKey(handler, code, ctrl, meta, preventDefault, stopPropagation) {
    return add(document, 'keydown', e => {
        if (e.code !== code || e.ctrlKey !== ctrl || e.metaKey !== meta || e.altKey || e.shiftKey) {
            return;
        }
        if (preventDefault) {
            e.preventDefault();
        }
        if (stopPropagation) {
            e.stopPropagation();
        }
        handler.invokeMethodAsync('Invoke', code);
    });
}

export function unsubscribe(id) {
    listeners.get(id)?.();
    listeners.delete(id);
}
