#!/usr/bin/env python3
# Stand-in for the LED and fan controller (a USB serial device), on a pseudo-terminal.
#
# Usage: python3 stubs/controller/controller.py [PATH] [--version N] [--sensors N1 N2 N3 N4]
#   PATH       symlink made to the pty's slave end, default /dev/ttyACM9 (the program scans
#              /dev/ttyACM* and /dev/ttyUSB*); removed on exit (SIGTERM or SIGINT).
#   --version  firmware version in hundredths, default 215 ("2.15").
#   --sensors  the four readings answered to "#J", default 25 26 -1 -1 (-1: not connected).
#
# Settings start as a controller fresh from the factory holds them; frames A-D, K-N, F-I and O
# change them and the next handshake reply carries them. Z restarts the controller: settings kept.
#
# Output: one line per message received, flushed at once (values are decimal bytes as received):
#   ready PATH                                  once the link exists
#   RPW2                                        "#RPW2" line; "R;<141 fields>;#" sent back
#   J                                           "#J" line; "J;n1;n2;n3;n4" sent back
#   line TEXT                                   any other text line starting with '#'
#   A strip=1 c1=R,G,B c2=R,G,B c3=R,G,B effect=E a=A b=B c=C              A-D: analog strip 1-4
#   K strip=1 c1=R,G,B c2=R,G,B c3=R,G,B effect=E a=A b=B c=C leds=N order=O  K-N: digital 1-4
#   F fan=1 mode=M s1=S1 s2=S2 s3=S3                                        F-I: fan 1-4
#   O sensor=N a=A b=B offset=OFF               OFF with the +128 bias removed (sent 123 -> -5)
#   E strip=N value=V                           N 1-4 digital, 5-8 analog; V 0 on, 202 off
#   V level=L
#   Z
#   X strip=N active=A rgb=R,G,B
#   Y fan=N active=A speed=S
#   T slot=S po2=P count=C px=HEX               slot 0-3; C = 2^P pixels; HEX = all 3*C bytes
#   Q slot=S count=256 px=HEX                   always 768 pixel bytes
#   skip HEX                                    bytes that start no known message
import argparse, os, pty, signal, sys, tty

p = argparse.ArgumentParser()
p.add_argument("path", nargs="?", default="/dev/ttyACM9")
p.add_argument("--version", type=int, default=215)
p.add_argument("--sensors", type=int, nargs=4, default=[25, 26, -1, -1])
args = p.parse_args()

# Factory state. Colour and effect slots 0-3 are digital strips 1-4, 4-7 analog strips 1-4.
colors = [[255, 0, 0, 0, 255, 0, 0, 0, 255] for _ in range(8)]
effect = [[1, 50, 0, 0] for _ in range(8)]  # effect, A, B, C
leds = [[30, 2] for _ in range(4)]  # LED count, colour order (2 = GRB)
fans = [[0, 3, 6, 10] for _ in range(4)]  # mode, speeds 1-3
ntc = [[30, 50, 128] for _ in range(4)]  # limit A, limit B, offset + 128


def reply():
    f = [args.version] + [m[0] for m in fans]
    for i in range(4, 8):
        f += colors[i]
    for i in range(4):
        f += colors[i]
    for i in range(4):
        f += leds[i] + effect[i]
    for i in range(4, 8):
        f += effect[i]
    for n in ntc:
        f += n[:2]
    for m in fans:
        f += m[1:]
    f += [n[2] for n in ntc]
    return "R;" + ";".join(map(str, f)) + ";#\n"


def rgb(b):
    return ",".join(map(str, b))


def strip(letter, d, slot):
    colors[slot] = list(d[:9])
    effect[slot] = list(d[9:13])
    s = f"{letter} strip={slot % 4 + 1} c1={rgb(d[0:3])} c2={rgb(d[3:6])} c3={rgb(d[6:9])} effect={d[9]} a={d[10]} b={d[11]} c={d[12]}"
    if slot < 4:
        leds[slot] = [d[13] | d[14] << 8, d[15]]
        s += f" leds={leds[slot][0]} order={d[15]}"
    return s


def fan(letter, d):
    fans["FGHI".index(letter)] = list(d)
    return f"{letter} fan={'FGHI'.index(letter) + 1} mode={d[0]} s1={d[1]} s2={d[2]} s3={d[3]}"


def sensor(d):
    if 1 <= d[0] <= 4:
        ntc[d[0] - 1] = list(d[1:])
    return f"O sensor={d[0]} a={d[1]} b={d[2]} offset={d[3] - 128}"


# letter: (frame length, decoder of the bytes after '#' and the letter)
FRAMES = {c: (15, lambda d, c=c: strip(c, d, 4 + "ABCD".index(c))) for c in "ABCD"}
FRAMES.update({c: (18, lambda d, c=c: strip(c, d, "KLMN".index(c))) for c in "KLMN"})
FRAMES.update({c: (6, lambda d, c=c: fan(c, d)) for c in "FGHI"})
FRAMES.update({
    "O": (6, sensor),
    "E": (4, lambda d: f"E strip={d[0]} value={d[1]}"),
    "V": (3, lambda d: f"V level={d[0]}"),
    "Z": (2, lambda d: "Z"),
    "X": (7, lambda d: f"X strip={d[0]} active={d[1]} rgb={rgb(d[2:5])}"),
    "Y": (5, lambda d: f"Y fan={d[0]} active={d[1]} speed={d[2]}"),
    "Q": (771, lambda d: f"Q slot={d[0]} count=256 px={d[1:].hex()}"),
})


def handle(buf, out):
    """Consumes complete messages from the front of buf; returns what is left."""
    while buf:
        if buf[0] != ord("#"):
            n = buf.find(b"#")
            n = len(buf) if n < 0 else n
            if buf[:n].strip(b"\r\n"):
                print("skip", buf[:n].hex(), flush=True)
            buf = buf[n:]
            continue
        if len(buf) < 2:
            return buf
        c = chr(buf[1])
        if c == "T":
            if len(buf) < 4:
                return buf
            size = 4 + 3 * 2 ** buf[3]
            if len(buf) < size:
                return buf
            d = buf[2:size]
            print(f"T slot={d[0]} po2={d[1]} count={2 ** d[1]} px={d[2:].hex()}", flush=True)
        elif c in FRAMES:
            size = FRAMES[c][0]
            if len(buf) < size:
                return buf
            print(FRAMES[c][1](buf[2:size]), flush=True)
        else:
            size = buf.find(b"\n") + 1
            if size == 0:
                return buf
            text = buf[:size].decode("ascii", "replace").strip()
            if text == "#RPW2":
                print("RPW2", flush=True)
                os.write(out, reply().encode())
            elif text == "#J":
                print("J", flush=True)
                os.write(out, ("J;" + ";".join(map(str, args.sensors)) + "\n").encode())
            else:
                print("line", text, flush=True)
        buf = buf[size:]
    return buf


def main():
    master, slave = pty.openpty()
    tty.setraw(slave)
    tty.setraw(master)
    if os.path.lexists(args.path):
        os.remove(args.path)
    os.symlink(os.ttyname(slave), args.path)
    signal.signal(signal.SIGTERM, lambda *a: sys.exit(0))
    try:
        print("ready", args.path, flush=True)
        buf = b""
        while True:
            buf = handle(buf + os.read(master, 4096), master)
    except KeyboardInterrupt:
        pass
    finally:
        os.remove(args.path)


main()
