#!/bin/bash
# 建立测试网络（网络命名空间 vlantest 里的 dnsmasq 充当局域网的DHCP服务器），运行测试，最后拆掉网络。
# 用法：bash tests/run.sh（需要root）
set -u
cd "$(dirname "$0")/.."
tmp=$(mktemp -d)

down() {
    [ -f "$tmp/dnsmasq.pid" ] && kill "$(cat "$tmp/dnsmasq.pid")" 2>/dev/null
    ip netns del vlantest 2>/dev/null
    rm -rf "$tmp"
}
trap down EXIT

ip netns del vlantest 2>/dev/null
ip netns add vlantest
ip link add vlan0 type veth peer name vlan1 netns vlantest
ip link set vlan0 up
ip -n vlantest addr add 10.77.0.1/24 dev vlan1
ip -n vlantest link set vlan1 up
ip netns exec vlantest dnsmasq --port=0 --interface=vlan1 --bind-interfaces \
  --dhcp-range=10.77.0.50,10.77.0.99,255.255.255.0,12h --dhcp-authoritative \
  --dhcp-option=6,10.77.0.1,10.77.0.2 --dhcp-leasefile="$tmp/leases" --pid-file="$tmp/dnsmasq.pid" || exit 1

if [ $# -gt 0 ]; then
    "$@"
else
    dotnet test tests/VLANClient.Tests
fi
