#!/usr/bin/env python3
"""Merges Name=Value lines (stdin) into a Mono registry key folder's values.xml, keeping other values."""
import os, sys
import xml.etree.ElementTree as ET

kind = "string"
args = sys.argv[1:]
if args[0] == "--int":
    kind, args = "int", args[1:]
folder = args[0]
os.makedirs(folder, exist_ok=True)
path = os.path.join(folder, "values.xml")
root = ET.parse(path).getroot() if os.path.exists(path) else ET.Element("values")
for line in sys.stdin.read().splitlines():
    name, _, value = line.partition("=")
    name = name.strip()
    for old in [v for v in root.findall("value") if v.get("name") == name]:
        root.remove(old)
    element = ET.SubElement(root, "value", name=name, type=kind)
    element.text = value
ET.ElementTree(root).write(path, encoding="utf-8")
