#!/usr/bin/env python3
# Stand-in for a Zalvevik I/O module, which is hardware that is not here.
# Usage: module.py PORT DATAFILE
# Listens on 127.0.0.1:PORT and prints every packet it receives (command, item, IOMode, payload;
# bytes that are not printable as \xNN). A login ("id,pw\r\n" read as R/1) that matches the ID
# and password of the data file's common line is answered with the file's lines in order, each
# as an R packet of its item; a wrong login or a reboot (S/6) closes the link.
# Data file: one line per item, "ITEM PAYLOAD", item 1 first: firmware,model,login ID,password.
import socket
import sys

HEADER = 14  # the header; its bytes 1 and 2 hold the payload length + 2, low byte first


def packet(command, item, payload):
    data = (payload + "\r\n").encode("ascii")
    header = bytearray(HEADER)
    header[1], header[2] = (len(data) + 2) % 256, (len(data) + 2) // 256
    header[12], header[13] = command, item
    return bytes(header) + data


def printable(data):
    return "".join(chr(b) if 32 <= b < 127 else "\\x%02x" % b for b in data)


def serve(link, replies, login):
    received = b""
    while True:
        chunk = link.recv(4096)
        if not chunk:
            print("link closed by the program", flush=True)
            return
        received += chunk
        while len(received) > 2 and len(received) >= 12 + received[1] + received[2] * 256:
            length = 12 + received[1] + received[2] * 256
            data, received = received[:length], received[length:]
            command, item, payload = data[12], data[13], data[HEADER:]
            print("%s/%d IOMode %d: %s" % (chr(command), item, data[11], printable(payload)), flush=True)
            if command == 0x53 and item == 6:
                print("reboot: closing the link", flush=True)
                return
            if command == 82 and item == 1:
                if payload.decode("ascii", "replace").strip() != login:
                    print("wrong login: closing the link", flush=True)
                    return
                for reply_item, reply in replies:
                    link.sendall(packet(82, reply_item, reply))


def main():
    port, path = int(sys.argv[1]), sys.argv[2]
    replies = []
    for line in open(path):
        if line.strip() and not line.startswith("#"):
            item, payload = line.rstrip("\r\n").split(" ", 1)
            replies.append((int(item), payload))
    common = replies[0][1].split(",")
    login = common[2] + "," + common[3]

    server = socket.socket(socket.AF_INET, socket.SOCK_STREAM)
    server.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    server.bind(("127.0.0.1", port))
    server.listen(1)
    print("module %s listening on 127.0.0.1:%d" % (common[1], port), flush=True)
    while True:
        link, _ = server.accept()
        print("link opened", flush=True)
        with link:
            serve(link, replies, login)


if __name__ == "__main__":
    main()
