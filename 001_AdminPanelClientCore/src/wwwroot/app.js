// The browser's side of the client core's services.

// The IANA name of the browser's time zone, such as "Europe/Paris".
export function timeZone() {
    return Intl.DateTimeFormat().resolvedOptions().timeZone;
}
