#!/usr/bin/env bash
# Stand-in for the remote PLC device (it can't be had here): answers each message on
# <imeiormac>/down with the same message on <imeiormac>/up, through the mosquitto broker.
mosquitto_sub -h 127.0.0.1 -t '+/down' -v | while read -r strTopic strMsg; do
    mosquitto_pub -h 127.0.0.1 -t "${strTopic%/down}/up" -m "$strMsg"
done
