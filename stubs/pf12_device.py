#!/usr/bin/env python3
"""Stand-in for the photometer on its serial line (no device is attached to these machines).

It opens a pseudo-terminal, links its slave side under --link (a name that Mono's
SerialPort.GetPortNames() lists, such as /dev/ttyUSB7) and behaves as the libraries expect the
device to:
- the probe byte 0x07 is answered with a "PF12+" record (major; minor; build; reset
  configuration; test flag; a skipped field; method-set version) and an "MB" record (serial
  number), records separated by 0x17, framed with SOH/STX ... ETX;
- every STX ... ETX command frame is recorded in --record (one line each) and acknowledged with
  STX + the command's keyword in lower case + ETX; with --garble N the N-th frame is answered
  once with "nak" instead, so that the sender has to send it again.
It prints "ready" once the link exists and removes the link when it ends.
"""
import argparse
import os
import pty
import signal
import sys
import tty

SOH, STX, ETX, PROBE, RS = b'\x01', b'\x02', b'\x03', b'\x07', b'\x17'


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument('--link', required=True)
    parser.add_argument('--version', default='2.1.35', help='major.minor.build')
    parser.add_argument('--reset-conf', type=int, default=0)
    parser.add_argument('--test', type=int, default=0, help='test flag, 0 or 1')
    parser.add_argument('--method-set', type=int, default=1)
    parser.add_argument('--serial', type=int, default=42)
    parser.add_argument('--record', help='file that receives every command frame')
    parser.add_argument('--garble', type=int, default=0)
    args = parser.parse_args()

    master, slave = pty.openpty()
    tty.setraw(slave)  # the slave stays open here, so the master never sees a hang-up
    if os.path.lexists(args.link):
        os.remove(args.link)
    os.symlink(os.ttyname(slave), args.link)
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    major, minor, build = args.version.split('.')
    identity = SOH + STX + ('PF12+;%s;%s;%s;%d;%d;0;%d' % (
        major, minor, build, args.reset_conf, args.test, args.method_set)).encode() + \
        RS + ('MB;%d' % args.serial).encode() + ETX
    record = open(args.record, 'ab') if args.record else None
    print('ready', flush=True)
    frame, frames = None, 0
    try:
        while True:
            for byte in (bytes([b]) for b in os.read(master, 4096)):
                if byte == STX:
                    frame = b''
                elif frame is None:
                    if byte == PROBE:
                        os.write(master, identity)
                elif byte == ETX:
                    frames += 1
                    if record:
                        record.write(frame + b'\n')
                        record.flush()
                    keyword = frame.split(b';')[0].lower()
                    os.write(master, STX + (b'nak' if frames == args.garble else keyword) + ETX)
                    frame = None
                else:
                    frame += byte
    finally:
        os.remove(args.link)


if __name__ == '__main__':
    main()
