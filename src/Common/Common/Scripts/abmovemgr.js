// CysaRix CalendarPro common move manager: drags a ghost of an element with the
// mouse and reports the cell (element with the given class) it is dropped on.
// ABMoveMgr.start(mousedownEvent, element, { cellClass, onDrop(cell, element), onCancel(element) })
// ABMoveMgr.cancel() ends a drag in progress without a drop.
var ABMoveMgr = (function () {
    var drag = null;

    function end() {
        var d = drag;
        jQuery(document).off('.abMove');
        if (d.ghost) d.ghost.remove();
        drag = null;
        return d;
    }

    function move(e) {
        var d = drag, el = jQuery(d.el);
        if (!d.ghost) {
            // a few pixels of slack keep plain clicks clicks
            if (Math.abs(e.pageX - d.x) + Math.abs(e.pageY - d.y) < 4) return false;
            d.ghost = el.clone().css({
                position: 'absolute', zIndex: 10000, margin: 0, opacity: 0.7,
                visibility: 'visible', pointerEvents: 'none', width: el.outerWidth()
            }).appendTo(document.body);
        }
        d.ghost.css({ left: e.pageX - d.dx, top: e.pageY - d.dy });
        return false;
    }

    function up(e) {
        var d = drag, target, cell = null;
        if (!d.ghost) {
            end();
            return;
        }
        d.ghost.hide();
        target = document.elementFromPoint(e.clientX, e.clientY);
        if (target) cell = jQuery(target).closest('.' + d.cellClass)[0] || null;
        end();
        // the click that may follow the drop must not reach the element
        jQuery(d.el).one('click.abMove', false);
        setTimeout(function () { jQuery(d.el).off('click.abMove'); }, 0);
        if (cell) d.onDrop(cell, d.el);
        else if (d.onCancel) d.onCancel(d.el);
    }

    function key(e) {
        if (e.which === 27) ABMoveMgr.cancel();
    }

    return {
        start: function (e, element, options) {
            var offset;
            if (e.which !== 1) return;
            offset = jQuery(element).offset();
            if (drag) this.cancel();
            drag = {
                el: element, cellClass: options.cellClass,
                onDrop: options.onDrop, onCancel: options.onCancel,
                x: e.pageX, y: e.pageY, dx: e.pageX - offset.left, dy: e.pageY - offset.top
            };
            jQuery(document).on('mousemove.abMove', move).on('mouseup.abMove', up).on('keydown.abMove', key);
            // no text selection, no native drag of links
            e.preventDefault();
        },

        cancel: function () {
            var d;
            if (!drag) return;
            d = end();
            if (d.ghost && d.onCancel) d.onCancel(d.el);
        }
    };
})();

if (typeof(Sys) !== 'undefined') Sys.Application.notifyScriptLoaded();
