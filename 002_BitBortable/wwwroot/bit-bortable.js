// The browser side of Bit.Bortable: pointer drags (mouse, touch, pen), the browser's own drag and
// drop, auto-scroll, the keyboard, the FLIP animation and the live region. Every registered list has
// its own .NET bridge (Start, Over, End, Key, Focus); the lists' contents live on the .NET side.

const lists = new Map(); // list element -> { el, bridge, options }
const boxes = new WeakMap(); // list element -> Map(item key -> DOMRect), from capture
let press = null; // the last press, for the delay of the browser's own drag
let pending = null; // a press that becomes a pointer drag once it moves
let drag = null; // the pointer or native drag in progress
let keyDrag = null; // the keyboard drag in progress: { id, lists }
let live = null; // the live region

export function register(list, bridge, options) {
    lists.set(list, { el: list, bridge, options });
    list.addEventListener('pointerdown', onPointerDown);
    list.addEventListener('dragstart', onDragStart);
    list.addEventListener('keydown', onKeyDown);
    list.addEventListener('focusin', onFocusIn);
}

export function configure(list, options) {
    const entry = lists.get(list);
    if (entry) {
        entry.options = options;
    }
}

export function unregister(list) {
    lists.delete(list);
    list.removeEventListener('pointerdown', onPointerDown);
    list.removeEventListener('dragstart', onDragStart);
    list.removeEventListener('keydown', onKeyDown);
    list.removeEventListener('focusin', onFocusIn);
}

// Remembers where each item of the list is, so that play can animate the items from there.
export function capture(list) {
    const rects = new Map();
    for (const item of list.children) {
        if (item.dataset.bortableKey && !item.hasAttribute('data-bortable-placeholder')) {
            rects.set(item.dataset.bortableKey, item.getBoundingClientRect());
        }
    }
    boxes.set(list, rects);
}

// Moves each item from its captured box to where it is now, over the given milliseconds.
export function play(list, animation) {
    const old = boxes.get(list);
    boxes.delete(list);
    if (!old || !(animation > 0)) {
        return;
    }
    for (const item of list.children) {
        const before = item.dataset.bortableKey && old.get(item.dataset.bortableKey);
        if (!before || item.hasAttribute('data-bortable-placeholder')) {
            continue;
        }
        const now = item.getBoundingClientRect();
        const dx = before.left - now.left, dy = before.top - now.top;
        if (!dx && !dy) {
            continue;
        }
        item.style.transition = 'none';
        item.style.transform = `translate(${dx}px, ${dy}px)`;
        item.getBoundingClientRect();
        item.style.transition = `transform ${animation}ms ease`;
        item.style.transform = '';
        setTimeout(() => item.style.transition = '', animation);
    }
}

// Says the text politely through a live region that screen readers read.
export function announce(text) {
    if (!text) {
        return;
    }
    if (!live || !live.isConnected) {
        live = document.createElement('div');
        live.className = 'bit-bortable-live';
        live.setAttribute('role', 'status');
        live.setAttribute('aria-live', 'polite');
        document.body.appendChild(live);
    }
    live.textContent = '';
    setTimeout(() => live.textContent = text, 0);
}

// ── Lists and items ──────────────────────────────────────────────────────────────────────────────

function byId(id) {
    for (const entry of lists.values()) {
        if (entry.options.id === id) {
            return entry;
        }
    }
    return null;
}

// The item of this list (not of a list nested in it) that the node lies in.
function itemOf(list, node) {
    const item = node instanceof Element ? node.closest('[data-bortable-item]') : null;
    return item && item.parentElement === list && !item.hasAttribute('data-bortable-placeholder') ? item : null;
}

function itemsOf(list) {
    return [...list.children].filter(c => c.hasAttribute('data-bortable-item') && !c.hasAttribute('data-bortable-placeholder'));
}

function isHorizontal(entry) {
    const direction = entry.options.direction;
    if (direction !== 'auto') {
        return direction === 'horizontal';
    }
    const shown = itemsOf(entry.el).map(c => c.getBoundingClientRect()).filter(r => r.width > 0);
    if (shown.length > 1) {
        return shown[1].left >= shown[0].right - 1 && shown[1].top < shown[0].bottom;
    }
    const style = getComputedStyle(entry.el);
    return style.display.includes('flex') && !style.flexDirection.startsWith('column');
}

function contains(r, x, y) {
    return x >= r.left && x <= r.right && y >= r.top && y <= r.bottom;
}

// Whether the pointer has passed the item: an item after the held one (or the placeholder) once the
// pointer enters its swap zone, an item before it until the pointer enters its swap zone. A list
// that flows horizontally wraps, so rows above the pointer count as passed.
function passed(r, x, y, side, horizontal, threshold) {
    if (horizontal) {
        if (y < r.top) {
            return false;
        }
        if (y > r.bottom) {
            return true;
        }
    }
    const start = horizontal ? r.left : r.top, size = horizontal ? r.width : r.height, at = horizontal ? x : y;
    const margin = size * (1 - threshold) / 2;
    return side > 0 ? at > start + margin : side < 0 ? at >= start + size - margin : at > start + size / 2;
}

// The index to send to the list's bridge for the pointer at d.x, d.y: the item under the pointer in
// swap mode (-1 for none), else the place the held item would take, counted with the held item still
// in place in its own list.
function indexIn(entry, d) {
    const options = entry.options, horizontal = isHorizontal(entry);
    const children = [...entry.el.children].filter(c => c.hasAttribute('data-bortable-item'));
    const items = children.filter(c => !c.hasAttribute('data-bortable-placeholder'));
    const rects = items.map(c => c.getBoundingClientRect());
    const threshold = Math.min(Math.max(options.swapThreshold, 0), 1);
    if (options.swap) {
        return rects.findIndex(r => contains(r, d.x, d.y) && passed(r, d.x, d.y, 1, horizontal, threshold) && !passed(r, d.x, d.y, -1, horizontal, threshold));
    }
    const held = items.findIndex(c => c.dataset.bortableKey === d.key);
    const anchor = children.indexOf(held >= 0 ? items[held] : children.find(c => c.hasAttribute('data-bortable-placeholder')));
    let count = 0;
    items.forEach((item, i) => {
        const side = anchor < 0 ? 0 : children.indexOf(item) > anchor ? 1 : -1;
        if (i !== held && passed(rects[i], d.x, d.y, side, horizontal, threshold)) {
            count++;
        }
    });
    if (held < 0) {
        return count;
    }
    if (options.invertSwap && contains(rects[held], d.x, d.y)) {
        // Measured on the held item itself: past the inverted threshold from its middle, it trades
        // places with the neighbour on that side.
        const r = rects[held];
        const offset = horizontal ? (d.x - r.left) / r.width * 2 - 1 : (d.y - r.top) / r.height * 2 - 1;
        const limit = Math.min(Math.max(options.invertedSwapThreshold, 0), 1);
        count = offset > limit ? Math.min(held + 1, items.length - 1) : offset < -limit ? Math.max(held - 1, 0) : held;
    }
    return count > held ? count + 1 : count;
}

// The list of the drag under the point: the innermost registered list that takes the drag (any
// registered list while the start is not yet answered, so that an early drop still ends over it).
function listAt(d, x, y) {
    let el = document.elementFromPoint(x, y);
    for (el = el && el.closest('[data-bortable-list]'); el; el = el.parentElement && el.parentElement.closest('[data-bortable-list]')) {
        const entry = lists.get(el);
        if (entry && (!d.lists || d.lists.includes(entry.options.id))) {
            return entry;
        }
    }
    return null;
}

// ── Pointer drags ────────────────────────────────────────────────────────────────────────────────

function onPointerDown(e) {
    const entry = lists.get(e.currentTarget);
    if (!entry || drag || pending || (e.pointerType === 'mouse' && e.button !== 0)) {
        return;
    }
    const item = itemOf(entry.el, e.target);
    if (!item || item.hasAttribute('data-bortable-disabled')) {
        return;
    }
    if (entry.options.handle) {
        const handle = e.target.closest(entry.options.handle);
        if (!handle || !item.contains(handle)) {
            return;
        }
    }
    press = { item, time: performance.now() };
    if (e.pointerType === 'mouse' && !entry.options.forceFallback && item.draggable) {
        return; // the browser's own drag and drop
    }
    const delay = e.pointerType === 'touch' ? entry.options.touchDelay : entry.options.delay;
    pending = { entry, item, key: item.dataset.bortableKey, pointerId: e.pointerId, type: e.pointerType, x: e.clientX, y: e.clientY, ready: delay <= 0 };
    if (!pending.ready) {
        const held = pending;
        held.timer = setTimeout(() => held.ready = true, delay);
    }
}

function onPointerMove(e) {
    const p = pending;
    if (p && e.pointerId === p.pointerId) {
        const moved = Math.hypot(e.clientX - p.x, e.clientY - p.y);
        if (!p.ready) {
            if (moved > p.entry.options.delayTolerance) {
                cancelPending();
            }
        } else if (moved > 3) {
            pending = null;
            begin(p.entry, p.item, p.type, e, { pointerId: p.pointerId, mirror: mirrorOf(p.entry, p.item, e) });
        }
        return;
    }
    const d = drag;
    if (d && !d.native && e.pointerId === d.pointerId) {
        move(d, e);
        d.mirror.el.style.transform = `translate(${e.clientX - d.mirror.x}px, ${e.clientY - d.mirror.y}px)`;
    }
}

function onPointerUp(e) {
    if (pending && e.pointerId === pending.pointerId) {
        cancelPending();
    }
    const d = drag;
    if (d && !d.native && e.pointerId === d.pointerId) {
        move(d, e, false);
        // The release must not also click the item (a click selects it in a multi-drag list).
        const swallow = click => click.stopPropagation();
        window.addEventListener('click', swallow, { capture: true, once: true });
        setTimeout(() => window.removeEventListener('click', swallow, { capture: true }), 0);
        end(d, e.type === 'pointercancel' ? 'cancel' : null);
    }
}

function cancelPending() {
    clearTimeout(pending.timer);
    pending = null;
}

// The held element follows the pointer, with the list's drag class.
function mirrorOf(entry, item, e) {
    const r = item.getBoundingClientRect();
    const el = item.cloneNode(true);
    for (const name of ['id', 'tabindex', 'data-bortable-key', 'data-bortable-item']) {
        el.removeAttribute(name);
    }
    el.setAttribute('aria-hidden', 'true');
    el.classList.add(...entry.options.dragClass.split(/\s+/).filter(Boolean));
    Object.assign(el.style, {
        position: 'fixed', left: `${r.left}px`, top: `${r.top}px`, width: `${r.width}px`, height: `${r.height}px`,
        margin: '0', boxSizing: 'border-box', pointerEvents: 'none', zIndex: '2147483647'
    });
    document.body.appendChild(el);
    getSelection()?.removeAllRanges();
    return { el, x: e.clientX, y: e.clientY };
}

// ── The browser's own drag and drop (the mouse, unless forceFallback) ─────────────────────────────

function onDragStart(e) {
    const entry = lists.get(e.currentTarget);
    const item = entry && itemOf(entry.el, e.target);
    if (!item) {
        return;
    }
    const early = !press || press.item !== item || performance.now() - press.time < entry.options.delay;
    if (drag || pending || entry.options.forceFallback || item.hasAttribute('data-bortable-disabled') || early) {
        e.preventDefault();
        return;
    }
    e.dataTransfer.effectAllowed = 'copyMove';
    e.dataTransfer.setData('text/plain', item.textContent.trim());
    // The browser takes its picture of the item right after this event: with the drag class on.
    const classes = entry.options.dragClass.split(/\s+/).filter(Boolean);
    item.classList.add(...classes);
    requestAnimationFrame(() => item.classList.remove(...classes));
    begin(entry, item, 'mouse', e, { native: true });
}

function onDragOver(e) {
    const d = drag;
    if (d && d.native) {
        move(d, e);
        if (d.over) {
            e.preventDefault();
            e.dataTransfer.dropEffect = d.clone ? 'copy' : 'move';
        }
    }
}

function onDrop(e) {
    const d = drag;
    if (d && d.native) {
        e.preventDefault();
        move(d, e, false);
        end(d, null);
    }
}

function onDragEnd() {
    const d = drag;
    if (d && d.native && !d.ending) {
        // Released over a list the drop would have come first: over one, the drag was cancelled.
        end(d, d.over ? 'cancel' : 'release');
    }
}

// ── The drag, whichever engine moves it ──────────────────────────────────────────────────────────

function begin(entry, item, type, e, how) {
    const d = drag = { ...how, source: entry, key: item.dataset.bortableKey, x: e.clientX, y: e.clientY, lists: null, id: 0 };
    d.started = entry.bridge.invokeMethodAsync('Start', d.key, type).catch(() => null).then(started => {
        if (!started) {
            finish(d);
            return;
        }
        d.lists = started.lists;
        d.id = started.drag;
        d.clone = started.clone;
        announce(started.announce);
        if (!d.ending) {
            hover(d);
            scroll(d);
        }
    });
}

function move(d, e, hovering = true) {
    d.x = e.clientX;
    d.y = e.clientY;
    d.over = listAt(d, d.x, d.y);
    if (hovering) {
        hover(d);
    }
}

// Sends the index under the pointer to the list under it, once per change, one call at a time; at
// the end only the last place the pointer had.
function hover(d, last = false) {
    const target = d.id && (last || !d.ending) ? listAt(d, d.x, d.y) : null;
    if (!target) {
        return;
    }
    // After a change the item that caused it may now lie on the other side of the held item: it
    // causes no change back until the pointer leaves it.
    const hit = itemsOf(target.el).find(c => contains(c.getBoundingClientRect(), d.x, d.y))?.dataset.bortableKey;
    if (hit !== d.trigger) {
        d.trigger = null;
    } else if (hit) {
        return;
    }
    const index = indexIn(target, d);
    if (d.last && d.last.target === target && d.last.index === index) {
        return;
    }
    d.last = { target, index };
    d.next = { target, index, hit };
    d.sending ??= (async () => {
        while (d.next) {
            const { target, index, hit } = d.next;
            d.next = null;
            const animated = lists.has(target.el) ? [target, d.source] : [d.source];
            animated.forEach(a => capture(a.el));
            const result = await target.bridge.invokeMethodAsync('Over', index, d.id).catch(() => -1);
            if (result === 1) {
                d.trigger = hit;
                requestAnimationFrame(() => animated.forEach(a => play(a.el, a.options.animation)));
            }
        }
        d.sending = null;
    })();
}

// Ends the drag on the source list's bridge: "drop" over a list, "release" outside every list,
// "cancel" on Escape; the answer is announced.
async function end(d, how) {
    if (d.ending) {
        return;
    }
    d.ending = true;
    d.mirror?.el.remove();
    await d.started;
    if (!how) {
        hover(d, true);
    }
    while (d.sending) {
        await d.sending;
    }
    if (d.id) {
        const animated = d.lists.map(byId).filter(Boolean);
        animated.forEach(a => capture(a.el));
        const text = await d.source.bridge.invokeMethodAsync('End', how ?? (listAt(d, d.x, d.y) ? 'drop' : 'release'), d.id).catch(() => null);
        requestAnimationFrame(() => animated.forEach(a => play(a.el, a.options.animation)));
        announce(text);
    }
    finish(d);
}

function finish(d) {
    d.ending = true;
    d.mirror?.el.remove();
    cancelAnimationFrame(d.frame);
    if (drag === d) {
        drag = null;
    }
}

// Scrolls the scrolling ancestor under the pointer, or the page, while the pointer is near its edge.
function scroll(d) {
    const options = d.source.options;
    if (!options.scroll || drag !== d || d.ending) {
        return;
    }
    const near = (at, low, high) => at < low + options.scrollSensitivity ? -options.scrollSpeed : at > high - options.scrollSensitivity ? options.scrollSpeed : 0;
    let scrolled = false;
    for (let el = document.elementFromPoint(d.x, d.y); el && el !== document.body && el !== document.documentElement && !scrolled; el = el.parentElement) {
        const style = getComputedStyle(el), r = el.getBoundingClientRect();
        const dx = /auto|scroll/.test(style.overflowX) ? near(d.x, r.left, r.right) : 0;
        const dy = /auto|scroll/.test(style.overflowY) ? near(d.y, r.top, r.bottom) : 0;
        const canX = dx < 0 ? el.scrollLeft > 0 : dx > 0 && el.scrollLeft + el.clientWidth < el.scrollWidth;
        const canY = dy < 0 ? el.scrollTop > 0 : dy > 0 && el.scrollTop + el.clientHeight < el.scrollHeight;
        if (canX || canY) {
            el.scrollBy(canX ? dx : 0, canY ? dy : 0);
            scrolled = true;
        }
    }
    if (!scrolled) {
        const dx = near(d.x, 0, innerWidth), dy = near(d.y, 0, innerHeight);
        if (dx || dy) {
            const x = scrollX, y = scrollY;
            scrollBy(dx, dy);
            scrolled = x !== scrollX || y !== scrollY;
        }
    }
    if (scrolled) {
        d.over = listAt(d, d.x, d.y);
        hover(d);
    }
    d.frame = requestAnimationFrame(() => scroll(d));
}

// ── The keyboard ─────────────────────────────────────────────────────────────────────────────────

async function onKeyDown(e) {
    const entry = lists.get(e.currentTarget);
    const item = entry && entry.options.keyboard ? itemOf(entry.el, e.target) : null;
    if (!item || e.target !== item) {
        return;
    }
    const items = itemsOf(entry.el).filter(c => !c.classList.contains('bit-bortable-hidden'));
    const index = items.indexOf(item);
    const k = keyDrag;
    let action = null, list = entry.options.id, to = index;
    if (e.key === ' ' || e.key === 'Enter') {
        action = k ? 'drop' : e.key === ' ' && e.shiftKey && entry.options.multiDrag ? 'select' : 'pick';
    } else if (k && e.key === 'Escape') {
        action = 'cancel';
    } else if (k) {
        const horizontal = isHorizontal(entry);
        const along = horizontal ? ['ArrowLeft', 'ArrowRight'] : ['ArrowUp', 'ArrowDown'];
        const across = horizontal ? ['ArrowUp', 'ArrowDown'] : ['ArrowLeft', 'ArrowRight'];
        if (e.key === 'Home' || e.key === 'End') {
            action = 'to';
            to = e.key === 'Home' ? 0 : items.length - 1;
        } else if (along.includes(e.key)) {
            action = 'to';
            to = index + (e.key === along[0] ? -1 : 1);
        } else if (across.includes(e.key)) {
            const next = byId(k.lists[k.lists.indexOf(list) + (e.key === across[0] ? -1 : 1)]);
            action = 'to';
            list = next?.options.id;
            to = next ? Math.min(index, itemsOf(next.el).length) : -1;
        }
        if (action === 'to' && (to < 0 || to >= items.length && list === entry.options.id)) {
            e.preventDefault();
            return; // already at the edge
        }
    }
    if (!action) {
        return;
    }
    e.preventDefault();
    const result = await entry.bridge.invokeMethodAsync('Key', item.dataset.bortableKey, action, list, to, k ? k.id : 0).catch(() => null);
    if (!result) {
        return;
    }
    keyDrag = result.dragging ? { id: result.drag || k.id, lists: result.lists || k.lists } : null;
    announce(result.announce);
    if (result.key) {
        focusKey(result.list, result.key);
    }
}

// Focuses the item with the key once the list has rendered it where it now is.
function focusKey(listId, key) {
    let frames = 0;
    const step = () => {
        const entry = byId(listId);
        const item = entry && itemsOf(entry.el).find(c => c.dataset.bortableKey === key);
        if (item && document.activeElement !== item) {
            item.focus();
        }
        if (++frames < 10) {
            requestAnimationFrame(step);
        }
    };
    requestAnimationFrame(step);
}

function onFocusIn(e) {
    const entry = lists.get(e.currentTarget);
    const item = entry && itemOf(entry.el, e.target);
    if (item && e.target === item) {
        entry.bridge.invokeMethodAsync('Focus', item.dataset.bortableKey).catch(() => { });
    }
}

document.addEventListener('pointermove', onPointerMove);
document.addEventListener('pointerup', onPointerUp);
document.addEventListener('pointercancel', onPointerUp);
document.addEventListener('dragover', onDragOver);
document.addEventListener('drop', onDrop);
document.addEventListener('dragend', onDragEnd);
document.addEventListener('keydown', e => {
    if (e.key === 'Escape' && drag && !drag.native) {
        e.preventDefault();
        end(drag, 'cancel');
    }
});
// A touch that holds an item past its delay moves the item, not the page.
document.addEventListener('touchmove', e => {
    if ((pending && pending.ready && pending.type === 'touch') || (drag && !drag.native)) {
        e.preventDefault();
    }
}, { passive: false });
