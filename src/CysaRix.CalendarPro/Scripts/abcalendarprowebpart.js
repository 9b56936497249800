// CysaRix CalendarPro client control: turns mouse and keyboard actions on the
// calendar grid (the table of 'ms-cal-gempty' cells) into postbacks of the web part.
Type.registerNamespace('CysaRix.CalendarPro');

(function ($) {
    var CELL = 'ms-cal-gempty';

    function icon(svg) {
        return 'data:image/svg+xml,' + encodeURIComponent(
            '<svg xmlns="http://www.w3.org/2000/svg" width="10" height="10">' + svg + '</svg>');
    }

    var EDIT_ICON = icon('<path d="M1 9l1-3 5-5 2 2-5 5z" fill="#555"/>'),
        DELETE_ICON = icon('<path d="M2 2l6 6M8 2l-6 6" stroke="#c00" stroke-width="2"/>');

    CysaRix.CalendarPro.CalendarProWebPart = function (element) {
        CysaRix.CalendarPro.CalendarProWebPart.initializeBase(this, [element]);
        this._name = null;
        this._viewType = 'month';
        this._firstDate = null;
        this._allowEditItemTitle = false;
        this._allowDragItem = false;
        this._allowResizeItem = false;
        this._allowDeleteItem = false;
        this._allowAddItem = false;
        this._titleRequired = true;
        this._items = {};
        this._grid = null;
    };

    CysaRix.CalendarPro.CalendarProWebPart.prototype = {
        get_name: function () { return this._name; },
        set_name: function (value) { this._name = value; },
        get_viewType: function () { return this._viewType; },
        set_viewType: function (value) { this._viewType = value; },
        get_firstDate: function () { return this._firstDate; },
        set_firstDate: function (value) {
            // "/Date(ms)/" holds server-local midnight: take the nearest local midnight
            var m = /Date\((-?\d+)/.exec(value), d = m ? new Date(+m[1]) : new Date(value);
            this._firstDate = new Date(d.getFullYear(), d.getMonth(), d.getDate() + (d.getHours() >= 12 ? 1 : 0));
        },
        get_allowEditItemTitle: function () { return this._allowEditItemTitle; },
        set_allowEditItemTitle: function (value) { this._allowEditItemTitle = value; },
        get_allowDragItem: function () { return this._allowDragItem; },
        set_allowDragItem: function (value) { this._allowDragItem = value; },
        get_allowResizeItem: function () { return this._allowResizeItem; },
        set_allowResizeItem: function (value) { this._allowResizeItem = value; },
        get_allowDeleteItem: function () { return this._allowDeleteItem; },
        set_allowDeleteItem: function (value) { this._allowDeleteItem = value; },
        get_allowAddItem: function () { return this._allowAddItem; },
        set_allowAddItem: function (value) { this._allowAddItem = value; },
        get__isTitleRequired: function () { return this._titleRequired; },
        set__isTitleRequired: function (value) { this._titleRequired = value; },
        get_items: function () { return this._items; },
        set_items: function (value) { this._items = value || {}; },

        initialize: function () {
            var self = this, table = $('.' + CELL).first().closest('table');
            CysaRix.CalendarPro.CalendarProWebPart.callBaseMethod(this, 'initialize');
            if (!table.length) return;
            this._grid = table;
            this._rows = $(table[0].rows).filter(function () { return $(this).children('.' + CELL).length; });
            this._cells = this._rows.children('.' + CELL);
            this._cells.find('a[href*="DispForm.aspx?ID="]').each(function () { self._decorate(this); });

            table.on('mousedown.abCal', '.abCalEvent', function (e) {
                if (self._allowDragItem && !$(e.target).closest('img, input, .calendarResizeBorder, .contEventEditing').length)
                    self._drag(e, this, $(this).data('abId'));
            }).on('mousedown.abCal', '.calendarResizeBorder', function (e) {
                self._resize(e, this);
            }).on('click.abCal', 'img.abCalEdit', function () {
                self._edit($(this).closest('.abCalEvent'));
            }).on('click.abCal', 'img.abCalDelete', function () {
                if (confirm('Delete this event?'))
                    self._post('delete,' + $(this).closest('.abCalEvent').data('abId'));
            }).on('dblclick.abCal', '.' + CELL, function (e) {
                if (self._allowAddItem && !$(e.target).closest('.abCalEvent, input').length)
                    self._add(this);
            });
        },

        dispose: function () {
            if (this._grid) this._grid.off('.abCal');
            this._grid = null;
            CysaRix.CalendarPro.CalendarProWebPart.callBaseMethod(this, 'dispose');
        },

        // Wraps an active event link with its handles and icons.
        _decorate: function (link) {
            var id = decodeURIComponent(/DispForm\.aspx\?ID=([^&#]*)/.exec(link.href)[1]),
                key = id.split('.')[0], item, box;
            if (!Object.prototype.hasOwnProperty.call(this._items, key)) return;
            item = this._items[key] || {};
            box = $(link).wrap('<div class="abCalEvent"></div>').parent().data('abId', id).data('abKey', key);
            if (this._allowDragItem) box.css('cursor', 'move');
            if (this._allowEditItemTitle && item.EditDisabled !== 'true')
                box.append($('<img class="abCalEdit" alt="Edit" title="Edit title"/>').attr('src', EDIT_ICON));
            if (this._allowDeleteItem && item.DeleteDisabled !== 'true')
                box.append($('<img class="abCalDelete" alt="Delete" title="Delete"/>').attr('src', DELETE_ICON));
            if (this._allowResizeItem && this._cellInfo(box.closest('.' + CELL)[0]).kind === 'slot') {
                box.prepend('<div class="calendarResizeBorder" data-edge="top"></div>');
                box.append('<div class="calendarResizeBorder" data-edge="bottom"></div>');
                box.children('.calendarResizeBorder').css({ height: 4, cursor: 'ns-resize', background: '#8aa4d0' });
            }
        },

        // Maps a grid cell to its date, time and kind ('month', 'allday' or 'slot').
        _cellInfo: function (cell) {
            var row = $(cell).parent(), r = this._rows.index(row),
                c = row.children('.' + CELL).index(cell), f = this._firstDate, month = this._viewType === 'month',
                d = new Date(f.getFullYear(), f.getMonth(), f.getDate() + (month ? this._cells.index(cell) : c));
            return {
                date: d.getFullYear() + ',' + (d.getMonth() + 1) + ',' + d.getDate(),
                time: !month && r > 0 ? Math.floor((r - 1) / 2) + ',' + 30 * ((r - 1) % 2) : '0,0',
                kind: month ? 'month' : r > 0 ? 'slot' : 'allday'
            };
        },

        _drag: function (e, box, id) {
            var self = this;
            ABMoveMgr.start(e, box, { cellClass: CELL, onDrop: function (cell) {
                var i = self._cellInfo(cell);
                self._post('drag,' + id + ',' + i.date + ',' + i.time + ',2,' +
                    { month: '0,1', allday: '1,0', slot: '0,0' }[i.kind]);
            } });
        },

        _resize: function (e, handle) {
            var self = this, box = $(handle).closest('.abCalEvent'), edge = $(handle).data('edge');
            ABMoveMgr.start(e, handle, { cellClass: CELL, onDrop: function (cell) {
                var i = self._cellInfo(cell);
                if (i.kind === 'slot') self._post('resize,' + box.data('abId') + ',' + edge + ',' + i.time + ',2');
            } });
        },

        // Turns the event's title into a text box; Enter posts, Escape restores.
        _edit: function (box) {
            var self = this, link = box.children('a'), item = this._items[box.data('abKey')] || {},
                input = $('<input type="text" class="abCalTitle"/>').val(item.Title != null ? item.Title : link.text());
            box.addClass('contEventEditing').children('a, .calendarResizeBorder').hide();
            input.insertAfter(link).focus().select();
            this._onKeys(input, function (title) {
                self._post('edit,' + box.data('abId') + ',' + title);
            }, function () {
                input.remove();
                box.removeClass('contEventEditing').children().show();
            });
        },

        // Puts a text box for a new event's title into the cell.
        _add: function (cell) {
            var self = this, input = $(cell).children('input.abCalNew'), i = this._cellInfo(cell);
            if (input.length) {
                input.focus();
                return;
            }
            input = $('<input type="text" class="abCalNew"/>').appendTo(cell).focus();
            this._onKeys(input, function (title) {
                self._post('add,' + i.date + ',' + (i.kind === 'slot' ? i.time + ',0' : '0,0,1') + ',' + title);
            }, function () {
                input.remove();
            });
        },

        // Enter commits the box's title (an empty one only if titles are optional), Escape cancels.
        _onKeys: function (input, commit, cancel) {
            var self = this;
            input.on('keydown', function (e) {
                var title = input.val().trim();
                if (e.which === 13) {
                    e.preventDefault();
                    if (title || self._titleRequired === false) commit(title);
                    else alert('Please enter a title.');
                } else if (e.which === 27) {
                    e.preventDefault();
                    cancel();
                }
            });
        },

        _post: function (argument) {
            __doPostBack(this._name, argument);
        }
    };

    CysaRix.CalendarPro.CalendarProWebPart.registerClass('CysaRix.CalendarPro.CalendarProWebPart', Sys.UI.Control);
})(jQuery);

if (typeof(Sys) !== 'undefined') Sys.Application.notifyScriptLoaded();
