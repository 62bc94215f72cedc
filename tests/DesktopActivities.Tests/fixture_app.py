#!/usr/bin/python3
# The window the desktop activity tests act on: a label, a button, a toggle button and an entry.
import gi
gi.require_version('Gtk', '3.0')
from gi.repository import GLib, Gtk

GLib.set_prgname('desktop-fixture')
GLib.set_application_name('desktop-fixture')
window = Gtk.Window(title='desktop-fixture')
window.set_default_size(400, 300)
box = Gtk.Box(orientation=Gtk.Orientation.VERTICAL)
box.pack_start(Gtk.Label(label='Hello label'), False, False, 0)
box.pack_start(Gtk.Button(label='Press me'), False, False, 0)
box.pack_start(Gtk.ToggleButton(label='Toggle me'), False, False, 0)
box.pack_start(Gtk.Entry(), False, False, 0)
window.add(box)
window.connect('destroy', Gtk.main_quit)
window.show_all()
Gtk.main()
