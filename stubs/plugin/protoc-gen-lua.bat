#!/usr/bin/env python3
# Stand-in for protoc-gen-lua, which no registry serves here. A protoc plugin: it reads the
# CodeGeneratorRequest on standard input and answers a CodeGeneratorResponse with one
# <base name>_pb.lua per file to generate, holding a Lua comment that names its .proto.
import os
import sys


def read_varint(data, pos):
    value = shift = 0
    while True:
        byte = data[pos]
        pos += 1
        value |= (byte & 0x7F) << shift
        shift += 7
        if byte < 0x80:
            return value, pos


def write_varint(value):
    out = bytearray()
    while value > 0x7F:
        out.append(value & 0x7F | 0x80)
        value >>= 7
    out.append(value)
    return bytes(out)


def length_delimited(number, payload):
    return write_varint(number << 3 | 2) + write_varint(len(payload)) + payload


def files_to_generate(request):
    # Every top-level field of a CodeGeneratorRequest is length-delimited; file_to_generate is 1.
    pos = 0
    while pos < len(request):
        key, pos = read_varint(request, pos)
        size, pos = read_varint(request, pos)
        if key >> 3 == 1:
            yield request[pos:pos + size].decode("utf-8")
        pos += size


response = b""
for proto in files_to_generate(sys.stdin.buffer.read()):
    name = os.path.splitext(os.path.basename(proto))[0] + "_pb.lua"
    content = "-- generated from " + proto + "\n"
    response += length_delimited(15, length_delimited(1, name.encode("utf-8")) + length_delimited(15, content.encode("utf-8")))
sys.stdout.buffer.write(response)
