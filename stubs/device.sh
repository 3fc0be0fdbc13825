#!/usr/bin/env bash
# Starts the stand-in for the device (stubs/Device) in a network namespace of its own: the device is
# 192.168.250.2, this machine's end 192.168.250.1. As root: stubs/device.sh [MAC] [DHCP|STATIC] [temperature]
set -e
cd "$(dirname "$0")"
ns=irdevice
if [ ! -e /run/netns/$ns ]; then
  ip netns add $ns
  ip link add irdevice0 type veth peer name irdevice1 netns $ns
  ip addr add 192.168.250.1/24 dev irdevice0
  ip link set irdevice0 up
  ip -n $ns addr add 192.168.250.2/24 dev irdevice1
  ip -n $ns link set irdevice1 up
  ip -n $ns link set lo up
fi
dll=Device/bin/Debug/net10.0/Device.dll
[ -f $dll ] || dotnet build Device -c Debug -nologo -v q >&2
exec ip netns exec $ns dotnet $dll "$@"
