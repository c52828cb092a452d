// The element at a point of the page's viewport, for the window finder. ChromeDebugger.Find and
// Firefox's SendJSToFindControl run this inside a function and call GetAllInfoInString(x, y); it
// returns an object with the keys of ChromeHTMLBlock and FirefoxHTMLBlock, or null where no element
// is. jQuery is not used, since Firefox's pages don't get it. The build places this file beside
// LFC.exe as findelement.js and findElementForFF.js.
function GetAllInfoInString(x, y) {
    var element = document.elementFromPoint(x, y);
    if (!element) {
        return null;
    }
    var rect = element.getBoundingClientRect();
    var isSelect = element.tagName.toLowerCase() === 'select';
    var label = element.labels && element.labels.length > 0 ? element.labels[0].innerText : element.getAttribute('name');
    return {
        left: rect.left,
        top: rect.top,
        right: rect.right,
        bottom: rect.bottom,
        width: rect.width,
        height: rect.height,
        text: element.innerText,
        value: element.value === undefined || element.value === null ? null : String(element.value),
        selectionvalue: isSelect ? (element.selectedIndex >= 0 ? element.options[element.selectedIndex].text : '') : null,
        name: label,
        tagname: element.tagName.toLowerCase(),
        csspath: GetCssPath(element)
    };
}

// A selector that document.querySelector resolves to the element: from the nearest ancestor (or
// the element itself) with an id unique in the page, each step down by its place among its
// parent's children.
function GetCssPath(element) {
    var steps = [];
    for (var node = element; node && node.nodeType === 1; node = node.parentElement) {
        if (node.id && document.querySelectorAll('#' + CSS.escape(node.id)).length === 1) {
            steps.unshift('#' + CSS.escape(node.id));
            break;
        }
        var step = node.tagName.toLowerCase();
        if (node.parentElement) {
            step += ':nth-child(' + (Array.prototype.indexOf.call(node.parentElement.children, node) + 1) + ')';
        }
        steps.unshift(step);
    }
    return steps.join(' > ');
}
