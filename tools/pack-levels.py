#!/usr/bin/env python3
"""pack-levels.py: builds Content/Levels.XML, the level file Scene.Load reads (src/Scene.cs:358-393).

Each room document below is packed into its room element's DATA attribute as base64 of a zlib stream (src/Scene.cs
skips the 2 header bytes and inflates); a tile layer's <object/> fragment is packed the same way as the layer's text.
Entities: name = class in NowherePatrol.Entities, label = what the scripts look up (FP.GetEntity) or which
Scene.Initializers entry a ScriptFoe/LiteEntity runs. Rooms are 320x180 screens; the floor is at y=144.
Run from anywhere: python3 tools/pack-levels.py   (add --dump DIR to also write every unpacked room as DIR/<room>.room.xml)
"""
import base64, os, sys, zlib

def pack(s): return base64.b64encode(zlib.compress(s.encode('utf-8'), 9)).decode('ascii')

def ent(cls, x, y, w, h, label='', props=None, path=None):
    inner = ''.join(f'<property name="{k}" value="{v}"/>' for k, v in (props or {}).items())
    if path:
        inner += '<path closed="False" start="0" direction="1">' + ''.join(f'<node x="{px}" y="{py}"/>' for px, py in path) + '</path>'
    tag = f'<{cls} name="{cls}" x="{x}" y="{y}" width="{w}" height="{h}" angle="0" label="{label}"'
    return f'    {tag}>{inner}</{cls}>\n' if inner else f'    {tag}/>\n'

def layer(alias, objs):  # objs: (x, y, clipX, clipY, clipW, clipH) into tileset "blank" (320x180)
    frag = ''.join(f'<object x="{o[0]}" y="{o[1]}" clipX="{o[2]}" clipY="{o[3]}" clipWidth="{o[4]}" clipHeight="{o[5]}"/>' for o in objs)
    return f'  <layer tileset="blank" alias="{alias}">{pack(frag)}</layer>\n'

def room(entities, layers_before='', layers_after='', terrain=''):
    return f'<room>\n{layers_before}  <entity>\n{"".join(entities)}  </entity>\n{terrain}{layers_after}</room>'

def floor(w, extra='', scroll=False):  # ground strip across the room and a wall just past each side (the player can't walk out): tile layer + solid terrain
    if scroll:  # a scrolling stage: one ground a screen, which the moving CameraLock wraps ahead of itself; no walls
        return (layer('floor', [(x, 144, 0, 0, 320, 36) for x in range(0, w, 320)]),
                '  <terrain>\n' + ''.join(f'    <ground x="{x}" y="144" points="0,0 320,0 320,36 0,36" type="Ground"/>\n' for x in range(0, w, 320)) + extra + '  </terrain>\n')
    return (layer('floor', [(x, 144, 0, 0, 320, 36) for x in range(0, w, 320)]),
            f'  <terrain>\n    <ground x="0" y="144" points="0,0 {w},0 {w},36 0,36" type="Ground"/>\n'
            + ''.join(f'    <ground x="{x}" y="-180" points="0,0 16,0 16,360 0,360" type="Ground"/>\n' for x in (-16, w)) + extra + '  </terrain>\n')

def rope(label, x, y):  # Rope reads Tearable, Stiffness and a path of >= 2 nodes (src/Entities/Verlet.cs)
    return ent('Rope', x, y, 16, 48, label, {'Tearable': 'False', 'Stiffness': '100'}, [(x, y), (x, y + 24), (x, y + 48)])

def mark(label, x, y, w=16, h=16): return ent('LiteEntity', x, y, w, h, label)

def stage(bosses, markers=(), screens=1, extra_layers='', scroll=None):
    """Player, CameraLock CAM over the whole room, ground marker + terrain, the boss script's markers, the boss(es).
    scroll (extra CAM properties): a scrolling stage, two screens, whose CAM of one screen moves with CameraLock loop
    Level (set by the 'Loop' property or by the boss) and wraps the grounds (one a screen) ahead of itself."""
    w = screens * 320
    lay, ter = floor(w, scroll=scroll is not None)
    ents = [ent('Player', 48, 96, 32, 32), ent('CameraLock', 0, 0, w if scroll is None else 320, 180, 'CAM', {'Lock X': 'True', 'Lock Y': 'True', **(scroll or {})}),
            mark('ground', 0, 144, w, 36)] + list(markers) + list(bosses)
    return screens, room(ents, lay + extra_layers, '', ter)

foe = lambda label, x, y, w=64, h=64: [ent('ScriptFoe', x, y, w, h, label)]
sides = [mark('left', 16, 112, 16, 32), mark('right', 288, 112, 16, 32), mark('start', 224, 112, 32, 32)]
walls = [mark('wall_left', 0, 0, 16, 144), mark('wall_right', 304, 0, 16, 144)]
hover = mark('INITFINALE', 0, 0, 320, 180)  # LiteScripts.INITFINALE: on its first update the player hovers and drifts with CAM

# room name: (width in screens, document); names = Global.LevelList InitRoom values (src/Entities/Global.GameVariables.cs). Boss = ScriptFoe
# labelled with its registered initializer; markers = the labels its script and closure look up.
stages = {
    'miniboss 1': stage(foe('KNIGHT', 224, 80), sides + [mark('midpoint', 152, 112, 16, 32)]),   # KNIFEHOOF
    'boss 1':     stage(foe('PILLAR', 232, 48, 48, 96), sides[:2]),                                # GIGA ROOK
    'miniboss 2': stage(foe('KETTLE', 224, 80), [ent('CameraLock', 0, 0, 320, 180, 'CENTER', {'Lock X': 'True', 'Lock Y': 'True'})]),  # KETTLEKLOPS
    'boss 2':     stage(foe('PAWN', 224, 80), sides),                                                 # FURNACE MIMIC
    'miniboss 3': stage(foe('FLYER', 224, 32),                                                        # HOVER HORN
                        [rope('clapper', 256, 40), mark('center', 152, 82), ent('ScriptFoe', 0, 0, 8, 8, 'HANDLER$BRIDGEHANDLER')]
                        + [ent('ScriptFoe', 40 + 48 * i, 128, 54, 16, f'{i}$BRIDGE') for i in range(6)],  # bridges the flyer's death hands over to
                        extra_layers=layer('glow', [(144, 56, 0, 0, 32, 32)])),
    'boss 3':     stage(foe('BELL', 112, 16, 96, 96), [rope('lefty', 96, 0), rope('righty', 224, 0)] + walls,  # FAIRY BELL
                        screens=2, scroll={}),                                                      # (BellBoss starts the loop)
    'boss 4':     stage(foe('DRUM', 112, 16, 96, 96), walls, screens=2, scroll={'Loop': 'Level'}),    # MIRROR CREEP
    'boss 5':     stage(foe('GIANT', 128, 32),                                                        # MURKY
                        [rope('lefty', 96, 0), rope('righty', 224, 0), mark('leftball', 88, 48), mark('rightball', 216, 48),
                         mark('0', 160, 144),   # k1/k2: where the PREMURKY cut-in MURKY's death spawns leads the player
                         mark('k2', 200, 112), ent('LiteEntity', 240, 112, 16, 16, 'k1', path=[(240, 112), (160, 112), (80, 112)])]),
    'boss ex1':   stage(foe('WORM', 224, 64), [hover], screens=2, scroll={'Loop': 'Level'}),            # HOT DOG (sets the loop's speed)
    'boss ex3':   stage(foe('HANDLORD', 224, 48), [hover]),                                           # THE HANDLER
    'boss 6':     stage(foe('PREMURKY', 240, 48, 32, 32),             # finale: the cut-in, whose end brings CORRUPTMURKY
                        [mark('k2', 200, 112), ent('LiteEntity', 240, 112, 16, 16, 'k1', path=[(240, 112), (400, 112), (560, 112)]),
                         mark('MURKY_MID', 480, 112), mark('LEVELEND_R', 600, 112),
                         ent('LiteEntity', 240, 48, 16, 16, 'MPLATFORM', path=[(240, 48), (480, 48)])], screens=2),
}

# The intro/ending driver (LiteScripts.CutsceneScript) pans the CameraLock CAM and moves the room's tile layers (bg[3], alias "mid").
backdrop = ''.join(layer(a, [(0, 0, 0, 0, 320, 180)]) for a in ('back', 'sky', 'mid', 'front'))
scenery = lambda label: [ent('LiteEntity', 0, 0, 320, 180, label), ent('CameraLock', 0, 0, 320, 180, 'CAM', {'Lock X': 'True', 'Lock Y': 'True'})]

# The tutorial's second screen: a one-way platform (Down+Jump drops through it) and an Npc whose text property is its dialogue.
tut_lay, tut_ter = floor(640, '    <ground x="384" y="112" points="0,0 96,0 96,8 0,8" type="Jump Through"/>\n')
npc_text = ('$humphrey&#10;NAME=Humphrey:&quot;Hoo! Training, are we?&quot;,&quot;Jump reads on, up and down pick.&quot;=ready,notyet&#10;'
            '-ready=&quot;I am ready&quot;&#10;&quot;Then off you go!&quot;&#10;-notyet=&quot;Not yet&quot;&#10;&quot;Take your time.&quot;')
rooms = {  # name: (width, height, document)
    'cutscenes': (1, 1, room(scenery('intro'), backdrop)),
    'menus':     (1, 1, room([ent('LiteEntity', 0, 0, 320, 180, 'menu')], '', layer('bg', [(0, 0, 0, 0, 320, 180)]))),
    'credits':   (1, 1, room(scenery('credits'), backdrop)),
    'tutorial':  (2, 1, room([ent('Player', 32, 96, 32, 32), ent('LiteEntity', 0, 0, 640, 180, 'tutorial'),
                                   ent('Npc', 560, 128, 16, 16, '', {'text': npc_text})], tut_lay, '', tut_ter)),
}
rooms.update({name: (w, 1, doc) for name, (w, doc) in stages.items()})

levels = ('<?xml version="1.0" encoding="utf-8"?>\n<Map cameraWidth="320" cameraHeight="180">\n'
          '  <Image>\n    <tileset name="blank" path="graphics\\scene\\blank.png"/>\n  </Image>\n  <Level Name="Levels">\n'
          + ''.join(f'    <room Name="{n}" Width="{w}" Height="{h}" DATA="{pack(d)}"/>\n' for n, (w, h, d) in rooms.items())
          + '  </Level>\n</Map>\n')
root = os.path.join(os.path.dirname(os.path.abspath(__file__)), '..')
open(os.path.join(root, 'Content', 'Levels.XML'), 'w', newline='\n').write(levels)
if '--dump' in sys.argv:
    out = sys.argv[sys.argv.index('--dump') + 1]; os.makedirs(out, exist_ok=True)
    for n, (w, h, d) in rooms.items(): open(os.path.join(out, n + '.room.xml'), 'w').write(d + '\n')
print(f'wrote Content/Levels.XML: {len(rooms)} rooms')
